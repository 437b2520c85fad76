// Stand-in for IKVM's java.net.URL and URLClassLoader: the loader loads the .NET assemblies
// that its file: URLs name (e.g. Drivers/sapdbc.jar) and finds classes there by full name.
using System.Reflection;

namespace java.net;

public sealed class URL(string spec)
{
    public string getPath() => spec.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? spec[5..] : spec;
}

public class URLClassLoader(URL[] urls) : java.lang.ClassLoader
{
    public override java.lang.Class loadClass(string name)
    {
        foreach (var url in urls)
        {
            var path = url.getPath();
            if (!File.Exists(path))
                continue;

            var type = Assembly.LoadFrom(path).GetType(name);
            if (type != null)
                return new java.lang.Class(type);
        }
        throw new java.lang.ClassNotFoundException(name);
    }
}
