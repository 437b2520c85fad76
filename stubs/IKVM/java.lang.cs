// Stand-in for IKVM's java.lang classes (IKVM is not served by the NuGet registry here):
// only the members that APIUtils calls, behaving as a JVM does for those calls.
using System.Reflection;

namespace java.lang;

public class ClassNotFoundException(string message) : Exception(message);

public class ClassLoader
{
    public virtual Class loadClass(string name) =>
        throw new ClassNotFoundException(name);
}

public sealed class Class
{
    private readonly Type _type;

    internal Class(Type type) { _type = type; }

    public static Class forName(string className, bool initialize, ClassLoader loader)
    {
        var klass = loader.loadClass(className);
        if (initialize) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(klass._type.TypeHandle);
        return klass;
    }

    public reflect.Constructor getDeclaredConstructor(params Class[] parameterTypes)
    {
        var constructor = _type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
            parameterTypes.Select(p => p._type).ToArray()) ?? throw new MissingMethodException(_type.FullName, ".ctor");
        return new reflect.Constructor(constructor);
    }
}

public sealed class Thread
{
    [ThreadStatic] private static Thread? _current;
    private ClassLoader? _contextClassLoader;

    public static Thread currentThread() => _current ??= new Thread();

    public void setContextClassLoader(ClassLoader loader) { _contextClassLoader = loader; }
}
