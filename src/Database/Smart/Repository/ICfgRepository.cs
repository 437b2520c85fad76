/*
 * Contract with one asynchronous Get call that yields a bool.
 */
namespace APIUtils.Database.Smart.Repository;

public interface ICfgRepository
{
    public Task<bool> Get();
}
