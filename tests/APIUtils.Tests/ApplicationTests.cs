/*
 * Starts the example API on a fresh test database. It checks that a request with a stored token
 * gets the company name from the database. It checks that the OpenAPI document, in the Development
 * environment, carries the expected title, version, description and operation texts. It checks
 * that a start with no appsettings.json fails with FileNotFoundException. It also checks that a
 * SmartDbContext resolved in a scope follows the tenant connection set earlier in that same scope.
 */
using System.Text.Json.Nodes;
using APIUtils.Database.Common;
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Tenants;
using APIUtils.Tenants.Interface;
using Example;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace APIUtils.Tests;

public class ApplicationTests
{
    [Fact]
    public async Task Inicia_RespondeDoBancoEPublicaOOpenApiEmDesenvolvimento()
    {
        var banco = Banco.Novo("inicio");
        // A GRW row with status 'A' and the current time is what makes 'token-inicio' accepted;
        // RequestTests shows older rows and rows with status 'F' being refused.
        Banco.Executa(banco, "INSERT INTO GRW (GRW_GUID, GRW_STATUS, GRW_DTHR) VALUES ('token-inicio', 'A', NOW())");
        await using var api = await ExemploApi.Inicia(banco, "Development");

        var empresa = await api.Get("/api/exemplo/empresa", "token-inicio");
        Assert.Equal("EMPRESA EXEMPLO", empresa["resultado"]!.GetValue<string>());

        var openApi = JsonNode.Parse(await api.Client.GetStringAsync("/openapi/v1.json"))!;
        Assert.Equal("Exemplo", openApi["info"]!["title"]!.GetValue<string>());
        Assert.Equal("1.1.0", openApi["info"]!["version"]!.GetValue<string>());
        Assert.Equal("API de exemplo construída sobre a APIUtils.", openApi["info"]!["description"]!.GetValue<string>());
        var operacao = openApi["paths"]!["/api/exemplo/empresa"]!["get"]!;
        Assert.Equal("Empresa do tenant", operacao["summary"]!.GetValue<string>());
        Assert.Contains("CFG_EMP", operacao["description"]!.GetValue<string>());

        // Uma falha na partida chega ao chamador como ela é
        var semSettings = Directory.CreateTempSubdirectory("exemplo").FullName;
        // The new temp folder is empty, so there is no appsettings.json; the FileNotFoundException
        // reaches the caller of ConfigureAndBuildApplication without being wrapped.
        Assert.Throws<FileNotFoundException>(() => new ExemploSetup([$"--contentRoot={semSettings}"]).ConfigureAndBuildApplication());
    }

    [Fact]
    public async Task DbContexts_SeguemOTenant()
    {
        await using var api = await ExemploApi.Inicia(Banco.Novo("contexto"));
        using var scope = api.App.Services.CreateScope();
        var tenants = scope.ServiceProvider.GetRequiredService<ITenantsService>();
        // The tenant is set before SmartDbContext is resolved from the same scope; the assertions
        // below depend on that order.
        tenants.SetConnection(new TenantsConnection
        {
            ConnectionString = "Data Source=srv;Initial Catalog=SMART", DatabaseType = DatabaseType.SqlServer
        });

        var contexto = scope.ServiceProvider.GetRequiredService<SmartDbContext>();
        Assert.True(contexto.Database.IsSqlServer());
        // StartsWith fixes only the given beginning, so the context's connection string may carry
        // more after it.
        Assert.StartsWith("Data Source=srv;Initial Catalog=SMART", contexto.Database.GetConnectionString());
    }
}
