namespace APIUtils.Exceptions;

/// <summary>
/// Exceção para quando um valor da INI não pode ser convertido para o tipo esperado.
/// </summary>
public class IniParseException<T> : Exception
{
    /// <summary>
    /// T only names the expected type in the message, e.g. Int32.
    /// </summary>
    public IniParseException(string section, string key, string value)
        : base($"O valor '{value}' da seção {section}, chave {key}, da INI não é um {typeof(T).Name} válido.") { }
}
