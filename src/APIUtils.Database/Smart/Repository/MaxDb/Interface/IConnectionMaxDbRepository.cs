/*
 * Declares the query, execute and commit operations of the shared base repository, plus
 * GetColunasSelect, the column list each repository selects.
 */
namespace APIUtils.Database.Smart.Repository.MaxDb.Interface;

public interface IConnectionMaxDbRepository
{
    Task<IEnumerable<T>> QueryAsync<T>(string sql) where T : new();
    Task<int> ExecuteAsync(string sql);
    Task<T?> QueryFirstOrDefaultAsync<T>(string sql) where T : new();
    T TrataRetorno<T>() where T : new();
    Task Commit();
}

public interface IMaxDbRepository
{
    public string GetColunasSelect();
}
