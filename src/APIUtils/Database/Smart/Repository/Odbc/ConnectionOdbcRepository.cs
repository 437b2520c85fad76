/*
 * Base repository that runs raw SQL with positional ? markers, either on the shared ODBC
 * connection and transaction of TransactionContextOdbc or, when the MaxDb UseJdbc setting is on,
 * on a JDBC connection opened per call. Parameters are turned into strings before binding. Each
 * row is read into a column-name dictionary, then copied onto a new T by matching property names
 * case-insensitively, which is why subclasses alias columns to property names. Static helpers
 * format the literals that subclasses splice into SQL text.
 */
using System.Data.Odbc;
using System.Globalization;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Settings;
using APIUtils.Tenants.Interface;
using Dapper;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class ConnectionOdbcRepository : IConnectionOdbcRepository
{
    private TransactionContextOdbc _context;
    private readonly bool _useJdbc;
    private readonly MaxDbJdbcConnectionFactory _jdbcFactory;
    /// <summary>
    /// TrataRetorno reads _result, so it only maps the row that QueryAsync stored last.
    /// </summary>
    private IEnumerable<dynamic> _results;
    private dynamic _result;

    public ConnectionOdbcRepository(
        TransactionContextOdbc context
    )
    {
        _context = context;
        _useJdbc = AppSettings.GetBool("MaxDb", "UseJdbc");
        _jdbcFactory = new MaxDbJdbcConnectionFactory();
        _results = Array.Empty<object>();
    }

    public async Task<IEnumerable<T>> QueryAsync<T>(string sql)
        where T : new()
    {
        return await QueryAsync<T>(sql, Array.Empty<object>());
    }

    /// <summary>
    /// Both backends yield rows as dictionaries keyed by column name or label, so the mapping loop
    /// is shared. Rows keep driver order, and no rows gives an empty list rather than null.
    /// </summary>
    protected async Task<IEnumerable<T>> QueryAsync<T>(string sql, params object[] parametros)
        where T : new()
    {
        var valores = ValoresParametros(parametros);
        IEnumerable<IDictionary<string, object>> results;
        if (_useJdbc)
        {
            results = await QueryJdbcAsync(sql, valores);
        }
        else
        {
            results = await QueryOdbcAsync(sql, valores);
        }
        _results = results;
        var lista = new List<T>();
        foreach (var result in _results)
        {
            _result = result;
            var obj = TrataRetorno<T>();
            lista.Add(obj);
        }
        return lista;
    }

    public async Task<T> QueryFirstOrDefaultAsync<T>(string sql)
        where T : new()
    {
        // Every row is read and mapped before the first is kept, so the SQL itself should narrow
        // the result. No row gives default(T).
        var results = await QueryAsync<T>(sql);
        return results.FirstOrDefault();
    }

    protected async Task<T> QueryFirstOrDefaultAsync<T>(string sql, params object[] parametros)
        where T : new()
    {
        var results = await QueryAsync<T>(sql, parametros);
        return results.FirstOrDefault();
    }

    public async Task<int> ExecuteAsync(string sql)
    {
        return await ExecuteAsync(sql, Array.Empty<object>());
    }

    protected async Task<int> ExecuteAsync(string sql, params object[] parametros)
    {
        var valores = ValoresParametros(parametros);
        if (_useJdbc)
        {
            return await ExecuteJdbcAsync(sql, valores);
        }

        return await ExecuteOdbcAsync(sql, valores);
    }

    /// <summary>
    /// A null array becomes no parameters, and a null element becomes an empty string, so ? markers
    /// never receive SQL NULL. For example, (5, null) becomes ["5", ""].
    /// </summary>
    private static string[] ValoresParametros(object[] parametros)
    {
        return (parametros ?? Array.Empty<object>())
            .Select(p => p?.ToString() ?? string.Empty)
            .ToArray();
    }

    private OdbcCommand CriaComandoOdbc(string sql, string[] parametros)
    {
        var command = new OdbcCommand(sql, _context.Connection, _context.Transaction);
        foreach (var parametro in parametros)
        {
            // Parameters are unnamed and bound in list order, so the arguments must follow the
            // order of the ? markers in the SQL text.
            command.Parameters.AddWithValue(string.Empty, parametro);
        }
        return command;
    }

    private static void DefineParametrosJdbc(java.sql.PreparedStatement statement, string[] parametros)
    {
        for (var i = 0; i < parametros.Length; i++)
        {
            // JDBC indexes start at 1, so element i fills marker i+1.
            statement.setString(i + 1, parametros[i]);
        }
    }

    public async Task Commit()
    {
        // JDBC calls use a connection opened and closed per call, so there is no shared
        // transaction here to commit.
        if (_useJdbc)
        {
            return;
        }

        await _context.Commit();
    }

    /// <summary>
    /// Sets each public instance property whose name matches a column, ignoring case, and whose
    /// value is not null. Other properties keep what the parameterless constructor gave them. Java
    /// objects from the JDBC driver become strings first, so Convert.ChangeType parses them into
    /// the property type, or into the underlying type of a nullable one. A value that cannot be
    /// converted makes ChangeType throw.
    /// </summary>
    public T TrataRetorno<T>()
        where T : new()
    {
        if (_result == null)
        {
            return default(T);
        }

        var obj = new T();
        var dict = (IDictionary<string, object>)_result;
        
        var properties = typeof(T).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        foreach (var prop in properties)
        {
            var columnName = dict.Keys.FirstOrDefault(k => string.Equals(k, prop.Name, StringComparison.OrdinalIgnoreCase));
            if (columnName != null && dict[columnName] != null)
            {
                var value = dict[columnName];
                var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                if (value.GetType().FullName?.StartsWith("java.") ?? false)
                {
                    value = value.ToString();
                }
                var convertedValue = Convert.ChangeType(value, targetType);
                prop.SetValue(obj, convertedValue);
            }
        }
        return obj;
    }

    private async Task<IEnumerable<IDictionary<string, object>>> QueryOdbcAsync(string sql, string[] parametros)
    {
        var lista = new List<IDictionary<string, object>>();
        using (var command = CriaComandoOdbc(sql, parametros))
        {
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var row = new Dictionary<string, object>();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        // DBNull is stored as null, so TrataRetorno leaves that property
                        // untouched.
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    lista.Add(row);
                }
            }
        }
        return lista;
    }

    private Task<IEnumerable<IDictionary<string, object>>> QueryJdbcAsync(string sql, string[] parametros)
    {
        var lista = new List<IDictionary<string, object>>();
        // Each query opens and disposes its own JDBC connection.
        using (java.sql.Connection connection = _jdbcFactory.Create())
        {
            using (java.sql.PreparedStatement statement = connection.prepareStatement(sql))
            {
                DefineParametrosJdbc(statement, parametros);
                using (java.sql.ResultSet resultSet = statement.executeQuery())
                {
                    var metaData = resultSet.getMetaData();
                    var columnCount = metaData.getColumnCount();
                    while (resultSet.next())
                    {
                        var row = new Dictionary<string, object>();
                        for (var i = 1; i <= columnCount; i++)
                        {
                            var label = metaData.getColumnLabel(i);
                            var value = resultSet.getObject(i);
                            row[label] = value;
                        }
                        lista.Add(row);
                    }
                    // The JDBC calls above run synchronously, so the returned task is already
                    // complete.
                    return Task.FromResult<IEnumerable<IDictionary<string, object>>>(lista);
                }
            }
        }
    }

    private async Task<int> ExecuteOdbcAsync(string sql, string[] parametros)
    {
        try
        {
            using (var command = CriaComandoOdbc(sql, parametros))
            {
                return await command.ExecuteNonQueryAsync();
            }
        }
        catch
        {
            // A failed command rolls back everything uncommitted on this context, not just this
            // statement. A new transaction begins before the exception is rethrown.
            _context.Rollback();
            throw;
        }
    }

    private Task<int> ExecuteJdbcAsync(string sql, string[] parametros)
    {
        using (java.sql.Connection connection = _jdbcFactory.Create())
        {
            using (java.sql.PreparedStatement statement = connection.prepareStatement(sql))
            {
                DefineParametrosJdbc(statement, parametros);
                return Task.FromResult(statement.executeUpdate());
            }
        }
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal, so it's becomes it''s.
    /// A null stays null.
    /// </summary>
    protected static string EscapaValor(object valor)
    {
        return valor?.ToString()?.Replace("'", "''");
    }

    /// <summary>
    /// Both null and empty strings become the NULL keyword.
    /// </summary>
    public static string InsereStringSeNulo(string valor)
    {
        if (!string.IsNullOrEmpty(valor))
        {
            return $"'{EscapaValor(valor)}'";
        }
        
        return "NULL";
    }

    public static string InsereIntegerSeNulo(int? valor)
    {
        if (valor != null)
        {
            return $"{valor}";
        }
        
        return "NULL";
    }

    /// <summary>
    /// Invariant culture keeps a dot as the separator, so 1234.5 is written as 1234.5 under any
    /// current culture.
    /// </summary>
    public static string InsereDecimalSeNulo(decimal? valor)
    {
        if (valor != null)
        {
            return $"{valor.Value.ToString(CultureInfo.InvariantCulture)}";
        }
        
        return "NULL";
    }

    /// <summary>
    /// Writes a quoted 24-hour timestamp down to the second, dropping fractions. A null becomes
    /// NULL.
    /// </summary>
    public static string InsereDateTimeSeNulo(DateTime? valor)
    {
        if (valor != null)
        {
            return $"'{valor:yyyy-MM-dd HH:mm:ss}'";
        }
        
        return "NULL";
    }

    public static string InsereDateTime(DateTime valor)
    {
        return $"'{valor:yyyy-MM-dd HH:mm:ss}'";
    }
}
