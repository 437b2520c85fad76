using System.Data.Odbc;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using APIUtils.CryptoUtils;
using Example;
using Microsoft.AspNetCore.Builder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APIUtils.Tests;

/// <summary>
/// A API de exemplo iniciada como um programa a inicia, com um appsettings.json próprio,
/// sobre um banco novo do stand-in do MaxDB (stubs/maxdb).
/// </summary>
public sealed class ExemploApi : IAsyncDisposable
{
    public WebApplication App { get; private init; } = null!;
    public HttpClient Client { get; private init; } = null!;

    /// <summary>
    /// environment defaults to Production; ajuste may change the settings before they are written,
    /// as JdbcTests does to switch MaxDb:UseJdbc.
    /// </summary>
    public static async Task<ExemploApi> Inicia(string connectionString, string environment = "Production",
        Action<JsonObject>? ajuste = null)
    {
        // DBMS and ConnectionString are stored encrypted with Crypto, as Conexao expects; UseJdbc
        // false keeps the default run on plain ODBC.
        var settings = new JsonObject
        {
            ["Ambiente"] = "P",
            ["Conexao"] = new JsonObject
            {
                ["DBMS"] = Crypto.Encrypt("MAXDB"),
                ["ConnectionString"] = Crypto.Encrypt(connectionString)
            },
            ["MaxDb"] = new JsonObject { ["UseJdbc"] = false },
            ["EmailSettings"] = new JsonObject
            {
                ["SmtpServer"] = "localhost", ["SmtpPort"] = 2525, ["SmtpUser"] = "alerta@exemplo.local",
                ["SmtpPass"] = "alerta", ["EmailDestinos"] = new JsonArray("suporte@exemplo.local", "dba@exemplo.local")
            }
        };
        ajuste?.Invoke(settings);
        // Every start gets its own folder, so one test's settings never reach another start.
        var contentRoot = Directory.CreateTempSubdirectory("exemplo").FullName;
        await File.WriteAllTextAsync(Path.Combine(contentRoot, "appsettings.json"), settings.ToJsonString());

        // Port 0 lets the server pick a free port; the real address is known only after
        // StartAsync, which is why the client is built from app.Urls afterwards.
        var app = new ExemploSetup([
            "--applicationName=Example", $"--contentRoot={contentRoot}", "--urls=http://127.0.0.1:0",
            $"--environment={environment}", "--Logging:LogLevel:Default=Warning"
        ]).ConfigureAndBuildApplication();
        await app.StartAsync();
        return new ExemploApi { App = app, Client = new HttpClient { BaseAddress = new Uri(app.Urls.First()) } };
    }

    public async Task<JsonObject> Get(string path, string? token = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, path);
        // Without the header the API answers 401 (see RequestTests).
        if (token != null) request.Headers.Add("X-AUTH-TOKEN", token);
        using var response = await Client.SendAsync(request);
        var json = (await response.Content.ReadFromJsonAsync<JsonObject>())!;
        // Normal and filter responses use statusCodigo, while token and middleware errors use
        // StatusCodigo (see RequestTests); either must match the HTTP status code.
        Assert.Equal((int)response.StatusCode, json["statusCodigo"]?.GetValue<int>() ?? json["StatusCodigo"]!.GetValue<int>());
        return json;
    }

    /// <summary>
    /// The client is released first, then the host is stopped before it is disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Client.Dispose();
        await App.StopAsync();
        await App.DisposeAsync();
    }
}

/// <summary>
/// Bancos de teste no stand-in do MaxDB: cada um com as tabelas Smart do banco "smart".
/// </summary>
public static class Banco
{
    /// <summary>
    /// Drops and recreates smart_&lt;nome&gt; and copies each table's structure with CREATE TABLE
    /// LIKE, but copies rows only for CFG, so CNT, GRW, INI, LWL and NWA start empty. Novo("log"),
    /// for example, gives "DSN=smart;DATABASE=smart_log".
    /// </summary>
    public static string Novo(string nome)
    {
        var banco = "smart_" + nome;
        Executa("DSN=smart", $"DROP DATABASE IF EXISTS {banco}", $"CREATE DATABASE {banco}",
            $"CREATE TABLE {banco}.CFG LIKE smart.CFG", $"INSERT INTO {banco}.CFG SELECT * FROM smart.CFG",
            $"CREATE TABLE {banco}.CNT LIKE smart.CNT", $"CREATE TABLE {banco}.GRW LIKE smart.GRW",
            $"CREATE TABLE {banco}.INI LIKE smart.INI", $"CREATE TABLE {banco}.LWL LIKE smart.LWL",
            $"CREATE TABLE {banco}.NWA LIKE smart.NWA");
        return $"DSN=smart;DATABASE={banco}";
    }

    /// <summary>
    /// All commands run in order on one connection with no transaction; a failing command throws
    /// and leaves the earlier ones applied.
    /// </summary>
    public static void Executa(string connectionString, params string[] comandos)
    {
        using var conexao = new OdbcConnection(connectionString);
        conexao.Open();
        foreach (var comando in comandos)
        {
            using var command = new OdbcCommand(comando, conexao);
            command.ExecuteNonQuery();
        }
    }

    public static List<string> Linhas(string connectionString, string sql)
    {
        using var conexao = new OdbcConnection(connectionString);
        conexao.Open();
        using var command = new OdbcCommand(sql, conexao);
        using var reader = command.ExecuteReader();
        var linhas = new List<string>();
        while (reader.Read())
            linhas.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i]?.ToString())));
        return linhas;
    }
}

/// <summary>
/// As mensagens que o stand-in do SMTP (stubs/smtp) gravou na sua pasta.
/// </summary>
public static class Correio
{
    /// <summary>
    /// SMTP_MAILDIR overrides the folder; Directory.GetFiles throws if the folder does not exist.
    /// </summary>
    private static readonly string Pasta = Environment.GetEnvironmentVariable("SMTP_MAILDIR") ?? "/var/tmp/apiutils-smtp";

    public static async Task<List<JsonObject>> Recebidas(Func<Task> acao)
    {
        // A snapshot taken before the action lets only files created during it be returned, sorted
        // by file name.
        var antes = Directory.GetFiles(Pasta, "*.json").ToHashSet();
        await acao();
        return Directory.GetFiles(Pasta, "*.json").Where(f => !antes.Contains(f)).Order()
            .Select(f => JsonNode.Parse(File.ReadAllText(f))!.AsObject()).ToList();
    }
}
