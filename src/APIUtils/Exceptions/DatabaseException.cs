using Microsoft.Data.SqlClient;

namespace APIUtils.Exceptions;

/// <summary>
/// Classe para tratar exceções relacionadas ao EntityFramework Core e SqlClient.
/// </summary>
public class DatabaseException : Exception
{
    /// <summary>
    /// The inner message is folded into the text, not kept as InnerException.
    /// </summary>
    public DatabaseException(SqlException sqlex)
        : base(sqlex.Message +
        (sqlex.InnerException != null ? " Detalhe: " + sqlex.InnerException.Message : "")) { }

    /// <summary>
    /// Keeps the original exception as InnerException.
    /// </summary>
    public DatabaseException(Microsoft.EntityFrameworkCore.DbUpdateException dbuex)
        : base(dbuex.Message, dbuex) { }
}
