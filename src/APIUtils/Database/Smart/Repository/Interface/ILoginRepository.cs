/*
 * Contract for finding a Grw record by token and adding new ones.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository.Interface;

public interface ILoginRepository
{
    Task<Grw> FindByToken(string token);
    Task Add(Grw model);
}
