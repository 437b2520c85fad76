/*
 * Looks up one INI row in SmartDbContext by section and key, matching IniIngCod to the section and
 * IniCod to the key.
 */
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle;

public class IniSqlServerOracleRepository : IIniSqlServerOracleRepository
{
    private SmartDbContext _db { get; set; }
    public IniSqlServerOracleRepository(SmartDbContext db)
    {
        _db = db;
    }

    public async Task<Ini?> FindBySectionAndKey(string section, string key)
    {
        // All matching rows are loaded and the first is returned, or null when none match.
        var result = await _db.Inis.Where(ini => ini.IniIngCod == section &&
                                                 ini.IniCod == key).ToListAsync();
        return result.FirstOrDefault();
    }
}
