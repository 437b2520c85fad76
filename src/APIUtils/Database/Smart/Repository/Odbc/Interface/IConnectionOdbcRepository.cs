/*
 * ODBC contract that runs raw SQL to get a typed list, an int, or the first row, where T needs a
 * parameterless constructor; TrataRetorno and Commit complete it.
 */
namespace APIUtils.Database.Smart.Repository.Odbc.Interface;

public interface IConnectionOdbcRepository
{
    Task<IEnumerable<T>> QueryAsync<T>(string sql) where T : new();
    Task<int> ExecuteAsync(string sql);
    Task<T> QueryFirstOrDefaultAsync<T>(string sql) where T : new();
    T TrataRetorno<T>() where T : new();
    Task Commit();
}
