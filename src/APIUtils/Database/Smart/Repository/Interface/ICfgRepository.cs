/*
 * Contract exposing a boolean Get plus GetCnpj and GetEmpresa string lookups.
 */
namespace APIUtils.Database.Smart.Repository.Interface;

public interface ICfgRepository
{
    Task<bool> Get();
    Task<string> GetCnpj();
    Task<string> GetEmpresa();
}
