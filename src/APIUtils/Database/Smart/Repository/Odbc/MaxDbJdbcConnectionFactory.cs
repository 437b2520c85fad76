using APIUtils.Drivers;
using java.sql;
using Driver = java.sql.Driver;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class MaxDbJdbcConnectionFactory
{
    public Connection Create()
    {
        var jarPath = Path.Combine(AppContext.BaseDirectory, "Drivers", "sapdbc.jar");
        var urlJar = new java.net.URL("file:" + jarPath);
        var classLoader = new java.net.URLClassLoader(new java.net.URL[] { urlJar });
        
        java.lang.Thread.currentThread().setContextClassLoader(classLoader);

        var driverClass = java.lang.Class.forName("com.sap.dbtech.jdbc.DriverSapDB", true, classLoader);
        var driverInstance = (java.sql.Driver)driverClass.getDeclaredConstructor().newInstance();
        
        DriverManager.registerDriver(new DriverShim(driverInstance));
        
        var props = new java.util.Properties();
        props.setProperty("user", "");
        props.setProperty("password", "");
        
        return DriverManager.getConnection("jdbc:sapdb://host/base", props);
    }
}
