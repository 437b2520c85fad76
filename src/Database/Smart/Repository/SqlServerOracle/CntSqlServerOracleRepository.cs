/*
 * Gives out the next number of a CNT counter row per type and series over the Entity Framework
 * context's own connection, and picks the Oracle or SQL Server path from the context's provider.
 * Both paths first try an increment that reports the new value in the same statement. Only when no
 * row matched do they insert the row with 1. A duplicate-key error on that insert means a
 * concurrent caller created the row first, so the path calls itself again and its increment then
 * succeeds. Any other error is rethrown as a plain Exception carrying only the message, and the
 * context connection is closed on every exit.
 */
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Exceptions;
using APIUtils.Tenants.Interface;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle;

public class CntSqlServerOracleRepository : ICntSqlServerOracleRepository
{
    private SmartDbContext _db { get; set; }
    public CntSqlServerOracleRepository(SmartDbContext db)
    {
        _db = db;
    }

    public async Task<int> GenerateNext(string cntTipo, short cntSerie)
    {
        if (_db.Database.IsOracle())
            return await this.GenerateNextOracle(cntTipo, cntSerie);
        else
            return await this.GenerateNextServer( cntTipo, cntSerie);
    }

    /// <summary>
    /// UPDATE with OUTPUT inserted makes the increment and the read of the new value a single
    /// statement.
    /// </summary>
    private async Task<int> GenerateNextServer(string cntTipo, short cntSerie)
    {
        var connection = _db.Database.GetDbConnection();
        try
        {
            using var cmd = connection.CreateCommand();

            cmd.CommandText = @"UPDATE CNT
                                SET CNT_NUM = CNT_NUM + 1
                                OUTPUT inserted.CNT_NUM
                                WHERE CNT_TIPO = @tipo AND CNT_SERIE = @serie";


            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@tipo", cntTipo));
            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@serie", cntSerie));

            // The connection is opened through the context so EF tracks its state, and
            // CloseConnectionAsync in the finally block closes it again.
            await _db.Database.OpenConnectionAsync();

            var resultado = await cmd.ExecuteScalarAsync();

            // When no row matches there is no result row, and the scalar comes back null.
            if (resultado != null && resultado != DBNull.Value)
            {
                return Convert.ToInt32(resultado);
            }

            //  Não existe → insert e retorna 1
            cmd.CommandText = @"INSERT INTO CNT (CNT_TIPO, CNT_SERIE, CNT_NUM)
                                VALUES (@tipo, @serie, 1);
                                SELECT 1;";

            // The command keeps its @tipo and @serie parameters, and the trailing SELECT 1 makes
            // the scalar the starting value.
            resultado = await cmd.ExecuteScalarAsync();
            return Convert.ToInt32(resultado);
        }
        catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 2627 or 2601)
        {
            // Outra chamada criou o mesmo contador ao mesmo tempo: o UPDATE agora o encontra
            return await GenerateNextServer(cntTipo, cntSerie);
        }
        catch (Exception ex)
        {
            // Only the message survives; the original exception type and stack trace are not
            // carried along.
            throw new Exception(ex.Message);
        }
        finally
        {
            await _db.Database.CloseConnectionAsync();
        }
    }

    /// <summary>
    /// A PL/SQL block is used so that RETURNING INTO can pass the incremented value back through an
    /// output parameter.
    /// </summary>
    private async Task<int> GenerateNextOracle(string cntTipo, short cntSerie)
    {
        var connection = _db.Database.GetDbConnection() as Oracle.ManagedDataAccess.Client.OracleConnection;

        try
        {
            using var cmd = connection!.CreateCommand() as Oracle.ManagedDataAccess.Client.OracleCommand;
            // Binding by name matches :tipo, :serie and :novoValor to the parameters by their
            // names instead of by their order.
            cmd!.BindByName = true;

            cmd.CommandText = @"
                                BEGIN
                                    UPDATE CNT
                                    SET CNT_NUM = CNT_NUM + 1
                                    WHERE CNT_TIPO = :tipo AND CNT_SERIE = :serie
                                    RETURNING CNT_NUM INTO :novoValor;
                                END;";

            cmd.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tipo", Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2) { Value = cntTipo });
            cmd.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("serie", Oracle.ManagedDataAccess.Client.OracleDbType.Int16) { Value = cntSerie });
            // Oracle NUMBER comes back as OracleDecimal, which is converted with ToInt32.
            var outParam = new Oracle.ManagedDataAccess.Client.OracleParameter("novoValor", Oracle.ManagedDataAccess.Client.OracleDbType.Decimal)
            {
                Direction = System.Data.ParameterDirection.Output
            };
            cmd.Parameters.Add(outParam);
            await _db.Database.OpenConnectionAsync();
            await cmd.ExecuteNonQueryAsync();

            // When no row matched, the output is DBNull or a null OracleDecimal, and both cases
            // fall through to the insert.
            if (outParam.Value != DBNull.Value)
            {
                var oracleDecimal = (Oracle.ManagedDataAccess.Types.OracleDecimal)outParam.Value;
                if (!oracleDecimal.IsNull)
                {
                    return oracleDecimal.ToInt32();
                }
            }

            // Não existe → insert e retorna 1
            cmd.Parameters.Clear();
            cmd.CommandText = @"INSERT INTO CNT (CNT_TIPO, CNT_SERIE, CNT_NUM)
                                VALUES (:tipo, :serie, 1)
                                RETURNING CNT_NUM INTO :novoValor";

            // The parameters were cleared, so the inputs are added again and the same output
            // object is reused to receive the inserted value.
            cmd.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tipo", Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2) { Value = cntTipo });
            cmd.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("serie", Oracle.ManagedDataAccess.Client.OracleDbType.Int16) { Value = cntSerie });
            outParam.Value = null; // reset do parâmetro de saída
            cmd.Parameters.Add(outParam);

            await cmd.ExecuteNonQueryAsync();

            // The RETURNING clause of the new row yields 1 here.
            var retorno = (Oracle.ManagedDataAccess.Types.OracleDecimal)outParam.Value!;
            return retorno.ToInt32();
        }
        catch (Oracle.ManagedDataAccess.Client.OracleException ex) when (ex.Number == 1)
        {
            // Outra chamada criou o mesmo contador ao mesmo tempo (ORA-00001): o UPDATE agora o encontra
            return await GenerateNextOracle(cntTipo, cntSerie);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            // Runs on every exit, including after a retry has returned, which has already opened
            // and closed the connection itself.
            await _db.Database.CloseConnectionAsync();
        }
    }
}
