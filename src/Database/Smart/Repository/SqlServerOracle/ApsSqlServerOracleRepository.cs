using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle;

public class ApsSqlServerOracleRepository(SmartDbContext db) : RepositorySmartDbContext<Aps>(db), IApsSqlServerOracleRepository
{
    private SmartDbContext _db { get; set; } = db;

    /// <summary>
    /// Executa um Script no Banco de Dados
    /// </summary>
    /// <param name="sql">Script SQL para ser executado</param>
    /// <returns></returns>
    public async Task ExecutarScript(string sql)
    {
        await _db.Database.ExecuteSqlRawAsync(sql);
    }

    /// <summary>
    /// Verifica se ja existe um aps;
    /// </summary>
    /// <param name="api">Nome da Api atual</param>
    /// <param name="versao">Versao do aps que está sendo chamado</param>
    /// <returns>True se existir</returns>
    public async Task<bool> Exists(string api, string versao)
    {
        var result = await _db.Apss.Where(x => x.ApsVersao == versao 
                && x.ApsNome == api).ToListAsync();

        return result.Count() > 0;
    }

    /// <summary>
    /// Busca a ultima versão do aps.
    /// </summary>
    /// <returns></returns>
    public async Task<string?> GetLastVersaoExecutada(string api)
    {
        var result = await _db.Apss.Where(x => x.ApsNome == api)
                                   .OrderByDescending(x => x.ApsId)
                                   .ToListAsync();

        return result.FirstOrDefault()?.ApsVersao;
    }
}
