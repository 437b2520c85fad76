/*
 * Wraps a java.sql Driver in a sealed C# class that implements the same interface and forwards
 * each of its seven methods, unchanged, to the instance passed to the constructor. Arguments,
 * return values and exceptions pass straight through, so the shim acts like the wrapped driver
 * wherever a Driver is expected.
 */
using System.Data.Common;
using java.sql;
using java.util;
using java.util.logging;

namespace APIUtils.Drivers;

//  References:
//    - https://stackoverflow.com/a/20367588
//    - https://stackoverflow.com/a/20363534
//    - https://pt.stackoverflow.com/a/622831
//    - http://www.connectionstrings.com/what-connection-string-properties-can-i-use-with-ikvm/
//    - http://stackoverflow.com/questions/13788161/how-to-access-a-mysql-database-using-c-sharp
//    - http://www.mysqltutorial.org/mysql-c-sharp.aspx
//    - https://sourceforge.net/projects/mysql-net/files/6.8/mysql-connector-java-5.1.23.zip/download

public sealed class DriverShim : Driver
{
    /// <summary>
    /// The wrapped driver, set once in the constructor and used by every forwarded call.
    /// </summary>
    private readonly Driver _driver;

    public DriverShim(Driver driver) { _driver = driver; }

    public bool acceptsURL(String url) { return _driver.acceptsURL(url); }

    public Connection connect(String url, Properties info)
        { return _driver.connect(url, info); }

    public int getMajorVersion() { return _driver.getMajorVersion(); }

    public int getMinorVersion() { return _driver.getMinorVersion(); }

    public DriverPropertyInfo[] getPropertyInfo(String url, Properties info)
        { return _driver.getPropertyInfo(url, info); }

    public bool jdbcCompliant() { return _driver.jdbcCompliant(); }

    public Logger getParentLogger() { return _driver.getParentLogger(); }
}
