namespace APIUtils.Exceptions;

/// <summary>
/// Exceção para quando a connectionStrings está incorreta.
/// </summary>
public class InvalidConnectionStringException : Exception
{
    public InvalidConnectionStringException(string connectionString)
        : base(Resource.InvalidConnectionString + connectionString) { }
}
