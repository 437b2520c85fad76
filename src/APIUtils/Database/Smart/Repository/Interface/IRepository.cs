/*
 * Generic contract for adding, updating and deleting class entities, with Commit as a separate
 * step.
 */
namespace APIUtils.Database.Smart.Repository.Interface;

public interface IRepository<T> where T : class
{
    void Add(T tabela);
    void Update(T tabela);
    void Delete(T tabela);
    Task Commit();
}
