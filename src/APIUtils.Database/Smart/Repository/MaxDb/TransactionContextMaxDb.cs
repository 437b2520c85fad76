/*
 * Opens one ODBC connection with a running transaction for callers to share, but only when
 * settings select MaxDb; otherwise Connection and Transaction stay null.
 */
using System.Data.Odbc;
using APIUtils.Database.Common;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class TransactionContextMaxDb : IDisposable
{
    public OdbcConnection Connection { get; }
    public OdbcTransaction Transaction { get; private set; }

    public TransactionContextMaxDb()
    {
        var settings = new DatabaseSettings();

        if (settings.DatabaseType != DatabaseType.MaxDb)
            return;
        
        Connection = new OdbcConnection(settings.ReadDbConnection());
        
        Connection.Open();
        
        Transaction = Connection.BeginTransaction();
    }

    public async Task Commit()
    {
        await Transaction.CommitAsync();

        // Begins a new transaction at once so the context stays usable after each commit.
        Transaction = Connection.BeginTransaction();
    }

    public void Rollback()
    {
        Transaction.Rollback();
    }

    public void Dispose()
    {
        // Null-conditional calls cover the non-MaxDb case, where neither object was created.
        Transaction?.Dispose();
        Connection?.Dispose();
    }
}
