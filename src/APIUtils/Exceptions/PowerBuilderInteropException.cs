namespace APIUtils.Exceptions;

/// <summary>
/// Exceção para erros ao manipular objetos do tipo IPowerBuilderObject, que
/// representa objetos do PowerBuilder ou Delphi.
/// </summary>
public class PowerBuilderInteropException : Exception
{
    public PowerBuilderInteropException() : base() { }
    
    public PowerBuilderInteropException(string message) : base(message) { }
}
