/*
 * Generic repository over SmartDbContext. Add, Update and Delete only mark entities in the change
 * tracker, and nothing reaches the database until Commit calls SaveChangesAsync.
 */
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Repository.Interface;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle;

public class RepositorySmartDbContext<T>(SmartDbContext db) : IRepository<T> where T : class
{
    private SmartDbContext _db { get; set; } = db;

    public void Add(T tabela)
    {
        _db.Add(tabela);
    }

    public void Update(T tabela)
    {
        _db.Update(tabela);
    }

    public void Delete(T tabela)
    {
        _db.Remove(tabela);
    }

    /// <summary>
    /// Writes all pending tracked changes of the context in one call.
    /// </summary>
    public async Task Commit()
    {
        await _db.SaveChangesAsync();
    }

}
