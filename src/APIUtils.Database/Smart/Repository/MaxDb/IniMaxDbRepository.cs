/*
 * Looks up one value in the INI table by section (INI_ING_COD) and key (INI_COD).
 */
using APIUtils.Database.Smart.Repository.MaxDb.Interface;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class IniMaxDbRepository : ConnectionMaxDbRepository, IIniMaxDbRepository, IMaxDbRepository
{
    public IniMaxDbRepository(TransactionContextMaxDb ctx) : base(ctx)
    {
    }

    public async Task<Model.Ini?> FindBySectionAndKey(string section, string key)
    {
        string sql = $@"SELECT {GetColunasSelect()}
                    FROM INI
                    WHERE INI_ING_COD = ?Secao?
                      AND INI_COD = ?Chave?";

        // Returns the first matching row mapped to Model.Ini, or null when none matches; null
        // arguments are searched as empty strings.
        return await QueryFirstOrDefaultAsync<Model.Ini>(sql, new
        {
            Secao = ValorTexto(section),
            Chave = ValorTexto(key)
        });
    }

    public string GetColunasSelect()
    {
        return @"INI.INI_ING_COD AS IniIngCod,
         INI.INI_COD AS IniCod,
         INI.INI_VALOR AS IniValor";
    }
}
