namespace APIUtils.Exceptions;

/// <summary>
/// Exceção para quando uma configuração não é encontrada.
/// </summary>
public class AppSettingNotFoundException : Exception
{
    public AppSettingNotFoundException(string message) : base(message) { }
}
