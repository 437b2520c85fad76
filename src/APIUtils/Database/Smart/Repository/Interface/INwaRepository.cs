/*
 * Contract for adding Nwa records and committing them afterwards.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository.Interface;

public interface INwaRepository
{
    void Add(Nwa tabela);
    Task Commit();
}
