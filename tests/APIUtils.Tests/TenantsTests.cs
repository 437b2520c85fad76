/*
 * Tests the tenant service that selects a database connection from configuration. It covers a
 * single encrypted connection, a list of connections keyed by CNPJ, the ODBC override, and
 * SMART.INI in the development environment. Configuration is replaced globally through
 * AppSettings.Root before each service is built. The service receives the HTTP context, whose CNPJ
 * header can select the tenant. Selection is tested by argument, by header, by header dictionary
 * and by falling back to the first entry, plus the failure on an unknown CNPJ.
 */
using APIUtils.CryptoUtils;
using APIUtils.Database.Common;
using APIUtils.Settings;
using APIUtils.Tenants;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

namespace APIUtils.Tests;

public class TenantsTests
{
    /// <summary>
    /// Replaces static configuration, so every test that calls this shares global state.
    /// </summary>
    private static void Configura(Dictionary<string, string?> valores) =>
        AppSettings.Root = new ConfigurationBuilder().AddInMemoryCollection(valores).Build();

    /// <summary>
    /// DBMS and connection strings are stored encrypted with Crypto.Encrypt, the form the service
    /// expects to decrypt.
    /// </summary>
    private static void ConfiguraMultiConexao(bool usaOdbc = false) => Configura(new()
    {
        ["Ambiente"] = "P",
        ["Conexao:UsaOdbc"] = usaOdbc.ToString(),
        ["Conexao:MultiConexao:0:Cnpj"] = "11111111000111",
        ["Conexao:MultiConexao:0:DBMS"] = Crypto.Encrypt("SQLSERVER"),
        ["Conexao:MultiConexao:0:ConnectionString"] = Crypto.Encrypt("Data Source=um"),
        ["Conexao:MultiConexao:1:Cnpj"] = "22222222000122",
        ["Conexao:MultiConexao:1:DBMS"] = Crypto.Encrypt("ORACLE"),
        ["Conexao:MultiConexao:1:ConnectionString"] = Crypto.Encrypt("Data Source=dois")
    });

    private static TenantsService Servico(string? cnpjHeader = null)
    {
        var context = new DefaultHttpContext();
        if (cnpjHeader != null) context.Request.Headers["CNPJ"] = cnpjHeader;
        return new TenantsService(new HttpContextAccessor { HttpContext = context });
    }

    [Fact]
    public void ConexaoUnica_DescriptografaDbmsEConnectionString()
    {
        Configura(new()
        {
            ["Ambiente"] = "P",
            ["Conexao:DBMS"] = Crypto.Encrypt("MAXDB"),
            ["Conexao:ConnectionString"] = Crypto.Encrypt("DSN=smart")
        });
        var tenants = Servico("99999999000199");

        // Until a tenant is loaded, there is no connection and the type is Invalid.
        Assert.Null(tenants.GetConnection());
        Assert.Equal(DatabaseType.Invalid, tenants.GetDbms());

        var todas = tenants.GetAllConnections();
        // In single-connection mode, "" loads the only connection even though the header carries a
        // CNPJ that is not configured.
        tenants.LoadTenantAtual("");

        Assert.Equal("DSN=smart", Assert.Single(todas).ConnectionString);
        Assert.Equal("DSN=smart", tenants.GetConnectionString());
        // A "MAXDB" connection is reported as ODBC by both IsOdbc and GetDbms(true).
        Assert.True(tenants.IsOdbc());
        Assert.Equal(DatabaseType.Odbc, tenants.GetDbms(true));
    }

    [Fact]
    public void MultiConexao_PorCnpj_PeloHeader_OuAPrimeira()
    {
        ConfiguraMultiConexao();

        Assert.Equal(["11111111000111", "22222222000122"], Servico().GetAllConnections().Select(c => c.Cnpj));

        var porCnpj = Servico("11111111000111");
        // The argument outranks the header. The header names the first entry, the argument names
        // the second, and the Oracle one is selected.
        porCnpj.LoadTenantAtual("22222222000122");
        Assert.True(porCnpj.IsOracle());
        Assert.Equal("Data Source=dois", porCnpj.GetConnectionString());

        var peloHeader = Servico("22222222000122");
        peloHeader.LoadTenantAtual();
        Assert.Equal("22222222000122", peloHeader.GetCnpj());

        // With no header and no argument, the first entry, SQL Server, is used.
        var primeira = Servico();
        primeira.LoadTenantAtual();
        Assert.True(primeira.IsSqlServer());

        var porHeaders = Servico();
        // LoadTenantByHeader accepts a plain dictionary or a HeaderDictionary, and a second call
        // replaces the current tenant.
        porHeaders.LoadTenantByHeader(new Dictionary<string, StringValues> { ["CNPJ"] = "22222222000122" });
        Assert.Equal("Data Source=dois", porHeaders.GetConnectionString());
        porHeaders.LoadTenantByHeader(new HeaderDictionary { ["CNPJ"] = "11111111000111" });
        Assert.Equal("Data Source=um", porHeaders.GetConnectionString());
    }

    [Fact]
    public void MultiConexao_CnpjDesconhecido_Falha()
    {
        ConfiguraMultiConexao();
        // An unknown CNPJ throws InvalidOperationException, and its message includes that CNPJ.
        var erro = Assert.Throws<InvalidOperationException>(() => Servico().LoadTenantAtual("33333333000133"));
        Assert.Contains("33333333000133", erro.Message);
    }

    [Fact]
    public void UsaOdbc_RoteiaPorOdbc_MantendoOTipoOriginal()
    {
        ConfiguraMultiConexao(usaOdbc: true);
        var tenants = Servico();
        tenants.LoadTenantAtual("11111111000111");

        // UsaOdbc routes the connection through ODBC, but GetDbms(true) still returns the
        // configured SqlServer.
        Assert.True(tenants.IsOdbc());
        Assert.Equal(DatabaseType.SqlServer, tenants.GetDbms(true));
    }

    [Fact]
    public void AmbienteDesenvolvimento_LeOSmartIni()
    {
        // DatabaseSettings lê C:\SMART\SMART.INI: fora do Windows, um arquivo com esse nome na pasta atual.
        const string caminho = "C:\\SMART\\SMART.INI";
        File.WriteAllLines(caminho, ["[SMART]", "DBMS=ODBC", "Dsn=smart", "LogId=smart", "LogPass=segredo"]);
        try
        {
            // Environment "D" has no connection entries, so the result comes only from the file:
            // DSN, UID and PWD are taken from Dsn, LogId and LogPass.
            Configura(new() { ["Ambiente"] = "D" });
            var tenants = Servico();
            tenants.LoadTenantAtual();

            Assert.True(tenants.IsOdbc());
            Assert.Equal("DSN=smart;UID=smart;PWD=segredo;", tenants.GetConnectionString());
        }
        finally
        {
            // The file is deleted even when an assertion fails, so no other test reads it.
            File.Delete(caminho);
        }
    }
}
