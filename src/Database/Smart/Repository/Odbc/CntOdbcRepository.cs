/*
 * Gives out the next number of a counter row in table CNT, keyed by type and series, and creates
 * the row at 1 when none exists. GenerateNext returns 0 for tenants that are not ODBC. Otherwise
 * it takes one of three paths: a JDBC connection when the MaxDb UseJdbc setting is on, a
 * lock-then-write ODBC path when the tenant reports plain ODBC, and an increment-with-OUTPUT path
 * in every other case. When the insert fails because a concurrent caller created the same counter,
 * that transaction is rolled back and the path calls itself again, so the retry works on the
 * existing row.
 */
using APIUtils.Database.Common;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Exceptions;
using APIUtils.Settings;
using APIUtils.Tenants.Interface;
using Dapper;
using java.sql;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System.Data.Odbc;
using System.Runtime;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class CntOdbcRepository :
    ConnectionOdbcRepository,
    ICntOdbcRepository
{
    /// <summary>
    /// Supplies the tenant check, the DBMS kind and the connection string that select and open a
    /// path.
    /// </summary>
    private ITenantsService tenantsService { get; set; }
    public CntOdbcRepository(TransactionContextOdbc ctx, ITenantsService tenantsService) : base(ctx)
    {
        this.tenantsService = tenantsService;
    }

    public async Task<int> GenerateNext(string cntTipo, short cntSerie)
    {
        // Non-ODBC tenants get 0 and the database is never touched.
        if (!tenantsService.IsOdbc())
            return 0;

        // The setting is checked before the DBMS kind, so when it is on, the JDBC path wins
        // whatever the tenant reports.
        if (AppSettings.GetBool("MaxDb", "UseJdbc"))
            return await GenerateNextJdbc(cntTipo, cntSerie);
        else if (tenantsService.GetDbms(true) == DatabaseType.Odbc)
            return await GenerateNextOdbc(cntTipo, cntSerie);
        else
            return await GenerateNextSqlServer(cntTipo, cntSerie);
    }

    /// <summary>
    /// Every call here is a blocking JDBC call, and the number is wrapped in a completed Task.
    /// </summary>
    private Task<int> GenerateNextJdbc(string cntTipo, short cntSerie)
    {
        var jdbcFactory = new MaxDbJdbcConnectionFactory();

        using (var conn = jdbcFactory.Create())
        {
            // With auto-commit off, the locking SELECT and the write share one transaction. The
            // finally block turns auto-commit back on before the connection is disposed.
            conn.setAutoCommit(false);

            try
            {
                // FOR UPDATE locks the existing counter row, so a concurrent caller waits for this
                // commit instead of reading the same number.
                var selectSql = $@"SELECT CNT_NUM 
                                     FROM CNT
                                     WHERE CNT_TIPO = ?
                                       AND CNT_SERIE = {cntSerie}
                                     FOR UPDATE";

                using (var stmt = conn.prepareStatement(selectSql))
                {
                    stmt.setString(1, cntTipo);

                    using (var rs = stmt.executeQuery())
                    {
                        int ultimoNumero = 0;
                        if (rs.next())
                        {
                            ultimoNumero = rs.getInt("CNT_NUM");
                        }

                        // Example: a stored 41 becomes 42 and is written by UPDATE. With no row
                        // the value stays 0, becomes 1 here, and the row is INSERTed.
                        ultimoNumero++;

                        string upsertSql = ultimoNumero == 1
                     ? $@"INSERT INTO CNT(CNT_TIPO, CNT_SERIE, CNT_NUM)
                 VALUES (?, {cntSerie}, {ultimoNumero})"
                     : $@"UPDATE CNT
                 SET CNT_NUM = {ultimoNumero}
                 WHERE CNT_TIPO = ?
                   AND CNT_SERIE = {cntSerie}";

                        using (var upsertStmt = conn.prepareStatement(upsertSql))
                        {
                            upsertStmt.setString(1, cntTipo);
                            upsertStmt.executeUpdate();
                        }

                        conn.commit();

                        return Task.FromResult(ultimoNumero);
                    }
                }
            }
            catch (SQLException ex) when (ContadorCriadoAoMesmoTempo(ex.getSQLState()))
            {
                // Outra chamada criou o mesmo contador ao mesmo tempo: gera de novo sobre a linha que ela criou
                conn.rollback();
                // The retry reads again from the start, and its locking SELECT now finds the row
                // the other caller inserted.
                return GenerateNextJdbc(cntTipo, cntSerie);
            }
            catch
            {
                // Any other failure undoes the partial write and is rethrown unchanged.
                conn.rollback();
                throw;
            }
            finally
            {
                conn.setAutoCommit(true);
            }
        }
    }


    /// <summary>
    /// Runs the same lock, increment and insert-or-update steps as the JDBC path, using Dapper over
    /// a new ODBC connection built from the tenant connection string.
    /// </summary>
    public async Task<int> GenerateNextOdbc(string cntTipo, short cntSerie)
    {
        using var conexao = new OdbcConnection(tenantsService.GetConnectionString());
        await conexao.OpenAsync();
        using var transacao = conexao.BeginTransaction();
        // ?cntTipo? is Dapper's pseudo-positional marker, which binds the cntTipo member of the
        // parameter object to an ODBC ? placeholder.
        var sql = $@"SELECT CNT_NUM CntNum,
                            1 Existe
                          FROM CNT
                          WHERE CNT_TIPO = ?cntTipo?
                            AND CNT_SERIE = {cntSerie}
                        FOR UPDATE";

        var result = await conexao.QueryFirstOrDefaultAsync<Contador>(sql, new { cntTipo }, transaction: transacao);

        int cntNum = 0;
        // Any row that is found, even one holding 0, leads to an UPDATE; only a missing row leads
        // to an INSERT.
        var criar = true;
        if (result != null)
        {
            criar = false;
            cntNum = result.CntNum;
        }

        cntNum++;

        var sqlUpdate = "";

        if (criar)
        {
            sqlUpdate = $@"INSERT INTO CNT(CNT_TIPO, CNT_SERIE, CNT_NUM) VALUES (?cntTipo?, {cntSerie}, {cntNum})";
        }
        else
        {
            sqlUpdate = $@"UPDATE CNT SET CNT_NUM = {cntNum} WHERE CNT_TIPO = ?cntTipo? AND CNT_SERIE = {cntSerie}";
        }

        try
        {
            await conexao.ExecuteAsync(sqlUpdate, new { cntTipo }, transaction: transacao);
        }
        catch (OdbcException ex) when (ContadorCriadoAoMesmoTempo(ex.Errors[0].SQLState))
        {
            // Outra chamada criou o mesmo contador ao mesmo tempo: gera de novo sobre a linha que ela criou
            transacao.Rollback();
            // The retry opens its own connection, and this connection and its transaction are
            // disposed when the method returns.
            return await GenerateNextOdbc(cntTipo, cntSerie);
        }
        transacao.Commit();

        return cntNum;
    }


    /// <summary>
    /// One statement both increments the counter and returns the new value through OUTPUT INSERTED.
    /// When no row matches, the query yields null.
    /// </summary>
    public async Task<int> GenerateNextSqlServer(string cntTipo, short cntSerie)
    {
        using var conexao = new OdbcConnection(tenantsService.GetConnectionString());
        await conexao.OpenAsync();
        using var transacao = conexao.BeginTransaction();
        var sql = $@"UPDATE CNT SET CNT_NUM = CNT_NUM + 1 OUTPUT INSERTED.CNT_NUM WHERE CNT_TIPO = ?cntTipo? AND CNT_SERIE = {cntSerie}";

        var cntNum = await conexao.QueryFirstOrDefaultAsync<int?>(sql, new { cntTipo }, transaction: transacao);
        // The increment is committed before any insert, and the insert then runs in a second
        // transaction on the same connection.
        transacao.Commit();

        if (!cntNum.HasValue)
        {
            // A new row starts at 1, and 1 is also the value returned.
            cntNum = 1;

            var sqlInserir = $@"INSERT INTO CNT(CNT_TIPO, CNT_SERIE, CNT_NUM) VALUES (?cntTipo?, {cntSerie}, {cntNum})";
            {
                using var transacao2 = conexao.BeginTransaction();
                try
                {
                    await conexao.ExecuteAsync(sqlInserir, new { cntTipo }, transaction: transacao2);
                }
                catch (OdbcException ex) when (ContadorCriadoAoMesmoTempo(ex.Errors[0].SQLState))
                {
                    // Outra chamada criou o mesmo contador ao mesmo tempo: o UPDATE agora o encontra
                    transacao2.Rollback();
                    // Once the other caller's row exists, the retry's UPDATE finds it and returns
                    // the incremented value.
                    return await GenerateNextSqlServer(cntTipo, cntSerie);
                }
                transacao2.Commit();
            }
        }

        return cntNum.Value;
    }

    // Chave duplicada ou deadlock no INSERT do contador: outra chamada o criou ao mesmo tempo
    private static bool ContadorCriadoAoMesmoTempo(string? sqlState) => sqlState is "23000" or "40001";

    /// <summary>
    /// Aliases map the CNT columns onto properties named CntTipo, CntSerie and CntNum.
    /// </summary>
    public string GetColunasSelect() =>
        @"CNT.CNT_TIPO AS CntTipo,
         CNT.CNT_SERIE AS CntSerie,
         CNT.CNT_NUM AS CntNum";

    /// <summary>
    /// Row shape for the ODBC path's locking SELECT. Existe is filled by the constant 1 column, but
    /// the path only tests whether the result is null.
    /// </summary>
    public class Contador
    {
        public int CntNum { get; set; }
        public int Existe { get; set; }
    }
}
