/*
 * Holds one ODBC connection with an open transaction, created only when the tenant uses ODBC and
 * UseJdbc is off; otherwise Connection and Transaction stay null. Commit and Rollback each begin a
 * new transaction at once, so later commands on this context still run inside one until Dispose.
 */
using System.Data.Odbc;
using APIUtils.Settings;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class TransactionContextOdbc : IDisposable
{
    public TransactionContextOdbc(ITenantsService tenantsService)
    {
        if (!tenantsService.IsOdbc())
        {
            return;
        }

        if (AppSettings.GetBool("MaxDb", "UseJdbc"))
        {
            return;
        }
        
        Connection = new OdbcConnection(tenantsService.GetConnectionString());
        Connection.Open();

        Transaction = Connection.BeginTransaction();
    }

    public OdbcConnection Connection { get; }
    public OdbcTransaction? Transaction { get; private set; }

    public void Dispose()
    {
        Transaction?.Dispose();
        Connection?.Dispose();
    }

    public async Task Commit()
    {
        await Transaction.CommitAsync(); 
        Transaction = Connection.BeginTransaction();
    }

    public void Rollback()
    {
        Transaction.Rollback();
        Transaction = Connection.BeginTransaction();
    }
}
