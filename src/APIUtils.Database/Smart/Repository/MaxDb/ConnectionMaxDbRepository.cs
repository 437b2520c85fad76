/*
 * Base class for the MaxDb repositories: it runs SQL through Dapper on the connection and
 * transaction held by one TransactionContextMaxDb, and maps each returned row onto a model by
 * reflection. Queries store the current row in _result and then call TrataRetorno, which reads it,
 * so that call must follow a query on the same instance. A failed command rolls back the shared
 * transaction.
 */
using System.Data.Odbc;
using APIUtils.Database.Smart.Repository.MaxDb.Interface;
using Dapper;


namespace APIUtils.Database.Smart.Repository.MaxDb;

public class ConnectionMaxDbRepository : IConnectionMaxDbRepository
{
    private readonly TransactionContextMaxDb _ctx;

    private IEnumerable<dynamic> _results;
    private dynamic? _result;

    public ConnectionMaxDbRepository(TransactionContextMaxDb ctx)
    {
        _ctx = ctx;
        _results = Array.Empty<dynamic>();
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a SQL literal: O'Brien becomes O''Brien, and
    /// null stays null.
    /// </summary>
    protected static string? EscapaAspas(object? valor)
    {
        return valor?.ToString()?.Replace("'", "''");
    }

    /// <summary>
    /// Turns null into an empty string and anything else into its ToString text, so 42 becomes
    /// "42". Nullable model fields are therefore sent as '' rather than NULL.
    /// </summary>
    protected static string ValorTexto(object? valor)
    {
        return valor?.ToString() ?? string.Empty;
    }

    public async Task<IEnumerable<T>> QueryAsync<T>(string sql) where T : new()
    {
        return await QueryAsync<T>(sql, null);
    }

    protected async Task<IEnumerable<T>> QueryAsync<T>(string sql, object? param) where T : new()
    {
        _results = await SqlMapper.QueryAsync(_ctx.Connection, sql, param: param, transaction: _ctx.Transaction);

        List<T> resultSet = new();

        foreach (var result in _results)
        {
            _result = result;

            var item = TrataRetorno<T>();

            resultSet.Add(item);
        }

        return resultSet;
    }

    public async Task<T?> QueryFirstOrDefaultAsync<T>(string sql) where T : new()
    {
        return await QueryFirstOrDefaultAsync<T>(sql, null);
    }

    protected async Task<T?> QueryFirstOrDefaultAsync<T>(string sql, object? param) where T : new()
    {
        _result = await SqlMapper.QueryFirstOrDefaultAsync(_ctx.Connection, sql, param: param, transaction: _ctx.Transaction);

        if (_result == null)
            return default(T);
        
        T item = TrataRetorno<T>();

        return item;
    }

    public T TrataRetorno<T>() where T : new()
    {
        if (_result == null)
            return default(T);
        
        IDictionary<string, dynamic?> o = _result;
            
        T objeto = new T();
        var props = typeof(T).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            
        foreach (var prop in props)
        {
            // Column names match property names ignoring case, so a column returned as GRWGUID
            // fills GrwGuid. Properties with no matching column, or with a null value, keep their
            // default.
            var chave = o.Keys.FirstOrDefault(k => string.Equals(k, prop.Name, StringComparison.OrdinalIgnoreCase));
                
            if (chave != null && o[chave] != null)
            {
                var valor = o[chave];
                var tipoDestino = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                // Nullable targets are unwrapped first because Convert.ChangeType cannot convert
                // to Nullable<T>. For example, a decimal 5 bound for an int? property becomes the
                // int 5.
                var valorConvertido = Convert.ChangeType(valor, tipoDestino);
                prop.SetValue(objeto, valorConvertido);
            }
        }

        return objeto;
    }
    
    public async Task<int> ExecuteAsync(string sql)
    {
        return await ExecuteAsync(sql, null);
    }

    protected async Task<int> ExecuteAsync(string sql, object? param)
    {
        try
        {
            int result = await SqlMapper.ExecuteAsync(_ctx.Connection, sql, param: param, transaction: _ctx.Transaction);
        
            return result;
        }
        catch
        {
            // Rollback undoes every statement run so far under this context, not only the failing
            // one, and the original exception is then rethrown unchanged.
            _ctx.Transaction.Rollback();

            throw;
        }        
            
    }

    public async Task Commit()
    {
        await _ctx.Commit();
    }
}
