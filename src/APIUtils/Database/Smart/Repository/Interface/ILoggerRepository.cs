/*
 * Logging contract: InsertNwaLwl takes a request's URL, method and bodies, plus an optional api
 * name and login, and returns an Lwl; Add and Commit are separate steps.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository.Interface;

public interface ILoggerRepository
{
    Task<Lwl> InsertNwaLwl(string url, string method, string requestBody, string responseBody, string apiName = null, string login = null);
    void Add(Lwl tabela);
    Task Commit();
}
