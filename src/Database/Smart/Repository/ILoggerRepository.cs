/*
 * Contract that builds an Lwl record from request and response data, with a separate Commit call.
 */
namespace APIUtils.Database.Smart.Repository;

using APIUtils.Database.Smart.Model;

public interface ILoggerRepository
{
    public Task<Lwl> InsertNwaLwl(string url, string method, string requestBody, string responseBody, string? apiName = null, string? login = null);
    public Task Commit();
}
