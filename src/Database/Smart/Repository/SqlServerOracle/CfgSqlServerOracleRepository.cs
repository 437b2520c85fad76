using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle;

public class CfgSqlServerOracleRepository : ICfgSqlServerOracleRepository
{
    private SmartDbContext _db { get; set; }
    public CfgSqlServerOracleRepository(SmartDbContext db)
    {
        _db = db;
    }
    /// <summary>
    /// Verifica se existe registros na tabela CFG
    /// </summary>
    /// <returns></returns>
    public async Task<bool> Get()
    {
        var result = await _db.Cfgs.ToListAsync();

        return result.Count != 0;
    }

    /// <summary>
    /// Busca o Cnpj
    /// </summary>
    /// <returns></returns>
    public async Task<string?> GetCnpj()
    {
        var result = await _db.Cfgs.Select(c => c.Cnpj).ToListAsync();

        return result.FirstOrDefault();
    }

    /// <summary>
    /// Busca a Empresa
    /// </summary>
    /// <returns></returns>
    public async Task<string?> GetEmpresa()
    {
        var result = await _db.Cfgs.Select(c => c.Empresa).ToListAsync();

        return result.FirstOrDefault();
    }
}
