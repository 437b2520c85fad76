/*
 * Contract for adding Lwl records and committing them afterwards.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository.Interface;

public interface ILwlRepository
{
    void Add(Lwl tabela);
    Task Commit();
}
