/*
 * Reads one INI row by section and key, binding section to INI_ING_COD and key to INI_COD in
 * marker order. The aliases in GetColunasSelect must equal Ini property names, because the base
 * class maps rows by name. A missing row gives null.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class IniOdbcRepository : ConnectionOdbcRepository, IIniOdbcRepository
{
    public IniOdbcRepository(TransactionContextOdbc context) : base(context) { }

    public async Task<Ini> FindBySectionAndKey(string section, string key)
    {
        var sql = @$"SELECT {GetColunasSelect()}
                    FROM INI
                    WHERE INI_ING_COD = ?
                      AND INI_COD = ?";
        return await QueryFirstOrDefaultAsync<Ini>(sql, section, key);
    }
    
    public string GetColunasSelect()
    {
        return @"INI.INI_ING_COD AS IniIngCod,
         INI.INI_COD AS IniCod,
         INI.INI_VALOR AS IniValor";
    }
}
