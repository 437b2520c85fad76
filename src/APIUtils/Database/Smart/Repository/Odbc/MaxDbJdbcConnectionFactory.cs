/*
 * Opens JDBC connections to a MaxDB database from .NET through a Java bridge, loading the driver
 * from a jar in the application's Drivers folder. The first Create call builds the class loader
 * and registers the driver under a lock, and later calls reuse that loader.
 */
using APIUtils.Drivers;
using java.sql;
using Driver = java.sql.Driver;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class MaxDbJdbcConnectionFactory
{
    // O driver é carregado e registrado uma só vez no processo
    private static readonly object Trava = new();
    /// <summary>
    /// Null until the first Create succeeds; it is assigned only after registration, so a failed
    /// load is retried on the next call.
    /// </summary>
    private static java.net.URLClassLoader? classLoader;

    public Connection Create()
    {
        lock (Trava)
        {
            if (classLoader == null)
            {
                var jarPath = Path.Combine(AppContext.BaseDirectory, "Drivers", "sapdbc.jar");
                var urlJar = new java.net.URL("file:" + jarPath);
                var loader = new java.net.URLClassLoader(new java.net.URL[] { urlJar });

                java.lang.Thread.currentThread().setContextClassLoader(loader);

                var driverClass = java.lang.Class.forName("com.sap.dbtech.jdbc.DriverSapDB", true, loader);
                var driverInstance = (java.sql.Driver)driverClass.getDeclaredConstructor().newInstance();

                DriverManager.registerDriver(new DriverShim(driverInstance));
                classLoader = loader;
            }
        }
        // Set on every call, outside the lock, because the context class loader belongs to the
        // calling thread, and threads other than the first caller would not have it.
        java.lang.Thread.currentThread().setContextClassLoader(classLoader);
        
        var props = new java.util.Properties();
        props.setProperty("user", "");
        props.setProperty("password", "");
        
        return DriverManager.getConnection("jdbc:sapdb://host/base", props);
    }
}
