/*
 * Contract for finding a Grw by token and inserting one, which returns an int.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository;

public interface ILoginRepository
{
    public Task<Grw> FindByToken(string token);
    public Task<int> Insert(Grw model);
}
