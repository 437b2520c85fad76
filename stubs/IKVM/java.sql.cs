// Stand-in for IKVM's java.sql types: the driver and statement interfaces with the members that
// APIUtils calls (disposable as IKVM makes AutoCloseable types), and a DriverManager that keeps
// the registered drivers and hands getConnection to the first one that accepts the URL.
using java.util;
using java.util.logging;

namespace java.sql;

public class SQLException(string message, Exception? cause = null, string? sqlState = null) : Exception(message, cause)
{
    public string? getSQLState() => sqlState;
}

public class DriverPropertyInfo(string name, string value)
{
    public string name = name;
    public string value = value;
}

public interface Driver
{
    bool acceptsURL(string url);
    Connection connect(string url, Properties info);
    int getMajorVersion();
    int getMinorVersion();
    DriverPropertyInfo[] getPropertyInfo(string url, Properties info);
    bool jdbcCompliant();
    Logger getParentLogger();
}

public interface Connection : IDisposable
{
    PreparedStatement prepareStatement(string sql);
    void setAutoCommit(bool autoCommit);
    void commit();
    void rollback();
}

public interface PreparedStatement : IDisposable
{
    void setString(int parameterIndex, string x);
    ResultSet executeQuery();
    int executeUpdate();
}

public interface ResultSet : IDisposable
{
    bool next();
    int getInt(string columnLabel);
    object getObject(int columnIndex);
    ResultSetMetaData getMetaData();
}

public interface ResultSetMetaData
{
    int getColumnCount();
    string getColumnLabel(int column);
}

public static class DriverManager
{
    private static readonly List<Driver> Drivers = [];

    public static void registerDriver(Driver driver)
    {
        // Repeats a driver registered twice; Java's DriverManager keeps one.
        lock (Drivers) Drivers.Add(driver);
    }

    public static Connection getConnection(string url, Properties info)
    {
        Driver[] drivers;
        lock (Drivers) drivers = Drivers.ToArray();

        foreach (var driver in drivers)
        {
            if (!driver.acceptsURL(url))
                continue;

            // A throw here stops the search; Java tries the remaining drivers first.
            var connection = driver.connect(url, info);
            if (connection != null)
                return connection;
        }
        throw new SQLException("No suitable driver found for " + url);
    }
}
