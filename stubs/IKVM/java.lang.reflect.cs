// Stand-in for IKVM's java.lang.reflect.Constructor: what Class.getDeclaredConstructor() hands back.
using System.Reflection;

namespace java.lang.reflect;

public sealed class Constructor
{
    private readonly ConstructorInfo _constructor;

    internal Constructor(ConstructorInfo constructor) { _constructor = constructor; }

    public object newInstance(params object[] args) => _constructor.Invoke(args);
}
