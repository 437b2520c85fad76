/*
 * Opens JDBC connections through a driver class loaded at runtime from a jar in the application's
 * Drivers folder. The first call builds a class loader for that jar, registers the driver with
 * DriverManager and caches the loader in a static field. Every call then sets that loader as the
 * current thread's context loader before requesting a connection.
 */
using System;
using System.IO;
using java.net;
using java.lang;
using java.sql;
using java.util;
using Driver = java.sql.Driver;

namespace APIUtils.Database.Smart.Repository.MaxDb
{
    public class MaxDbJdbcConnectionFactory
    {
        // load and register the driver once per process
        private static readonly object DriverLock = new();
        /// <summary>
        /// Stays null until the driver has been registered, so it also serves as the
        /// once-per-process flag checked under DriverLock.
        /// </summary>
        private static URLClassLoader? classLoader;

        public Connection Create()
        {
            lock (DriverLock)
            {
                if (classLoader == null)
                {
                    string jarPath = Path.Combine(AppContext.BaseDirectory, "Drivers", "sapdbc.jar");
                    string jarUrl = "file:" + jarPath;

                    var jarUri = new URL(jarUrl);
                    var loader = new URLClassLoader(new[] { jarUri });
                    java.lang.Thread.currentThread().setContextClassLoader(loader);

                    // force-load the driver class from that loader
                    Class driverClass = Class.forName(
                        "com.sap.dbtech.jdbc.DriverSapDB",
                        true,
                        loader
                    );

                    // register it with DriverManager
                    var driverInstance = (Driver)driverClass
                        .getDeclaredConstructor()
                        .newInstance();

                    DriverManager.registerDriver(new Drivers.DriverShim(driverInstance));
                    // Assigned last, so any exception above leaves it null and the next call
                    // retries the whole load.
                    classLoader = loader;
                }
            }
            // Runs on every call because the context loader is per thread, and a caller's thread
            // may not be the one that loaded the driver.
            java.lang.Thread.currentThread().setContextClassLoader(classLoader);

            var props = new Properties();
            props.setProperty("user", "");
            props.setProperty("password", "");
            return DriverManager.getConnection("jdbc:sapdb://host/base", props);
        }
    }
}
