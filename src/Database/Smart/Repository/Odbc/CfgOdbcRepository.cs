/*
 * Reads table CFG through the inherited ODBC query helpers. Each query selects the company and
 * CNPJ columns under aliases that match the Cfg properties, and callers get either whether any row
 * exists or a field of the first row.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class CfgOdbcRepository(TransactionContextOdbc ctx) : ConnectionOdbcRepository(ctx), ICfgOdbcRepository
{
    /// <summary>
    /// Verifica se existe registros na tabela CFG
    /// </summary>
    /// <returns></returns>
    public async Task<bool> Get()
    {
        var sql = $@"SELECT {GetColunasSelect()}
                    FROM CFG";

        // Every row is loaded only to test whether one exists, so an empty table gives false.
        var result = await QueryAsync<Cfg>(sql);

        return result.Any();
    }

    /// <summary>
    /// Busca o Cnpj
    /// </summary>
    /// <returns></returns>
    public async Task<string?> GetCnpj()
    {
        var sql = $@"SELECT {GetColunasSelect()}
                    FROM CFG";

        var result = await QueryFirstOrDefaultAsync<Cfg>(sql);

        // With no rows the result is null, and the null-conditional access returns null instead of
        // throwing.
        return result?.Cnpj;
    }

    /// <summary>
    /// Busca a Empresa
    /// </summary>
    /// <returns></returns>
    public async Task<string?> GetEmpresa()
    {
        var sql = $@"SELECT {GetColunasSelect()}
                    FROM CFG";

        var result = await QueryFirstOrDefaultAsync<Cfg>(sql);

        return result?.Empresa;
    }

    /// <summary>
    /// The aliases Empresa and Cnpj match the Cfg property names, which lets the query helper map
    /// each row.
    /// </summary>
    public string GetColunasSelect() =>
        @"CFG.CFG_EMP AS Empresa,
          CFG.CFG_CGC AS Cnpj";
}
