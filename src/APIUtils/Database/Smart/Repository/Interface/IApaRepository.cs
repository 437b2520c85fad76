/*
 * Repository contract for Apa records, adding an existence check by api, versao and command.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository.Interface;

public interface IApaRepository : IRepository<Apa>
{
    Task<bool> Exists(string api, string versao, string nomeComando);
}
