/*
 * Aps repository contract: last executed version per api, an existence check by api and version,
 * and raw SQL script execution.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository.Interface;

public interface IApsRepository : IRepository<Aps>
{
    Task<string> GetLastVersaoExecutada(string api);

    Task<bool> Exists(string api, string versao);

    Task ExecutarScript(string sql);
}
