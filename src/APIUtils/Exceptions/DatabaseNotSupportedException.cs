namespace APIUtils.Exceptions;

/// <summary>
/// Exceção para quando um DBMS não é suportado.
/// </summary>
public class DatabaseNotSupportedException : Exception
{
    public DatabaseNotSupportedException(string dbms)
        : base(string.Format(Resource.DatabaseNotSupported, dbms)) { }
}
