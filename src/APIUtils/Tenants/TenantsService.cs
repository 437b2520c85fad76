/*
 * Holds the current tenant's database connection for one service instance and answers questions
 * about it. With no MultiConexao entries configured, loading builds a single connection from
 * DatabaseSettings. Otherwise the CNPJ comes from the argument or the request's Cnpj header, a
 * blank one falls back to the first entry, and the entry's DBMS and connection string are
 * decrypted into a TenantsConnection. Until a load method or SetConnection runs, the getters give
 * null and GetDbms gives Invalid.
 */
using APIUtils.Constants;
using APIUtils.Database.Common;
using APIUtils.Settings;
using APIUtils.Tenants.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace APIUtils.Tenants;

public class TenantsService(IHttpContextAccessor httpContextAccessor) : ITenantsService
{
    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
    private TenantsConnection? _connection;

    public string GetConnectionString() => _connection?.ConnectionString!;

    public TenantsConnection GetConnection() => _connection!;

    public DatabaseType GetDbms(bool original = false)
    {
        if (_connection == null)
            return DatabaseType.Invalid;

        return original ? _connection.DatabaseTypeOriginal : _connection.DatabaseType;
    }

    public string GetCnpj() => _connection?.Cnpj!;

    /// <summary>
    /// These call GetDbms() with original false, so they compare DatabaseType and never
    /// DatabaseTypeOriginal.
    /// </summary>
    public bool IsOdbc() => GetDbms() == DatabaseType.Odbc;

    public bool IsOracle() => GetDbms() == DatabaseType.Oracle;

    public bool IsSqlServer() => GetDbms() == DatabaseType.SqlServer;

    /// <summary>
    /// Does not touch the current connection. With no entries, the list holds one connection from
    /// DatabaseSettings whose Cnpj stays empty. Otherwise it holds one decrypted connection per
    /// entry, in configuration order.
    /// </summary>
    public List<TenantsConnection> GetAllConnections()
    {
        var multiConexoes = AppSettings.MultiConexoes;
        if (multiConexoes.Count == 0)
            return [CriaConexaoUnica()];

        return multiConexoes.Select(CriaConexao).ToList();
    }

    public void SetConnection(TenantsConnection connection)
    {
        _connection = connection;
    }

    public void LoadTenantAtual(string cnpj = "")
    {
        var multiConexoes = AppSettings.MultiConexoes;
        if (multiConexoes.Count == 0)
        {
            SetConnection(CriaConexaoUnica());
            return;
        }

        // The argument takes precedence, and the header is read only when the argument is blank.
        // Outside a request HttpContext is null, so the CNPJ stays empty and the first entry is
        // used.
        if (string.IsNullOrWhiteSpace(cnpj))
            cnpj = _httpContextAccessor.HttpContext?.Request.Headers[RequestParamNames.Cnpj].ToString() ?? "";

        var conexao = string.IsNullOrWhiteSpace(cnpj) ? multiConexoes[0] : AppSettings.GetConexao(cnpj);
        SetConnection(CriaConexao(conexao));
    }

    public void LoadTenantByHeader(Dictionary<string, StringValues> headers)
    {
        // When the key is absent, cnpj stays the default StringValues, whose ToString gives an
        // empty string, so LoadTenantAtual falls back as for a blank CNPJ.
        headers.TryGetValue(RequestParamNames.Cnpj, out var cnpj);
        LoadTenantAtual(cnpj.ToString());
    }

    public void LoadTenantByHeader(IHeaderDictionary headers)
    {
        // For a missing key the indexer yields empty StringValues, which leads to the same
        // fallback to the first entry.
        LoadTenantAtual(headers[RequestParamNames.Cnpj].ToString());
    }

    private static TenantsConnection CriaConexaoUnica()
    {
        var settings = new DatabaseSettings();
        return new TenantsConnection
        {
            ConnectionString = settings.ReadDbConnection(),
            DatabaseType = settings.DatabaseType,
            DatabaseTypeOriginal = settings.DatabaseTypeOriginal
        };
    }

    private static TenantsConnection CriaConexao(MultiConexaoSettings conexao)
    {
        var settings = new DatabaseSettings();
        // DBMS is decrypted once and mapped twice: false gives the DatabaseType used to pick
        // repositories, and true gives the original type.
        var dbms = settings.Decrypt(conexao.DBMS);
        return new TenantsConnection
        {
            Cnpj = conexao.Cnpj,
            ConnectionString = settings.Decrypt(conexao.ConnectionString),
            DatabaseType = settings.DetermineDatabaseType(dbms, false),
            DatabaseTypeOriginal = settings.DetermineDatabaseType(dbms, true)
        };
    }
}
