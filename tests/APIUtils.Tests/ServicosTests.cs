/*
 * Exercises the INI service and the CFG, CNT and login repositories through the sample API over an
 * ODBC test database. Each test creates a named database, optionally seeds rows, and starts the
 * API. Services are then resolved from a scope whose current tenant is loaded first. The INI test
 * covers typed reads, whitespace trimming, defaults for missing keys and the exception type thrown
 * for each unparseable value.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Exceptions;
using APIUtils.Settings;
using APIUtils.Tenants.Interface;
using Microsoft.Extensions.DependencyInjection;

namespace APIUtils.Tests;

/// <summary>
/// IniService e repositórios sobre ODBC, como a API de exemplo os registra.
/// </summary>
public class ServicosTests
{
    /// <summary>
    /// Services resolved from the scope depend on the current tenant, so LoadTenantAtual must run
    /// before any lookup. The caller disposes the returned scope.
    /// </summary>
    private static IServiceScope Escopo(ExemploApi api)
    {
        var scope = api.App.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<ITenantsService>().LoadTenantAtual();
        return scope;
    }

    [Fact]
    public async Task IniService_LeCadaTipoComPadraoEErroDeConversao()
    {
        var banco = Banco.Novo("ini");
        // The GRW row stores 'valido', which the HTTP request below passes as its second argument.
        // The INI rows include ' 42 ' with spaces, 's' for a bool, and 'abc', which fits no
        // numeric type.
        Banco.Executa(banco, "INSERT INTO GRW (GRW_GUID, GRW_STATUS, GRW_DTHR) VALUES ('valido', 'A', NOW())",
            "INSERT INTO INI VALUES ('TESTE', 'TEXTO', 'valor')", "INSERT INTO INI VALUES ('TESTE', 'INTEIRO', ' 42 ')",
            "INSERT INTO INI VALUES ('TESTE', 'BOOL', 's')", "INSERT INTO INI VALUES ('TESTE', 'DOUBLE', '1.5')",
            "INSERT INTO INI VALUES ('TESTE', 'DECIMAL', '2.25')", "INSERT INTO INI VALUES ('TESTE', 'RUIM', 'abc')");
        await using var api = await ExemploApi.Inicia(banco);

        Assert.Equal("valor", (await api.Get("/api/exemplo/ini/TESTE/TEXTO", "valido"))["resultado"]!.GetValue<string>());

        using var scope = Escopo(api);
        var ini = scope.ServiceProvider.GetRequiredService<IIniService>();
        // ' 42 ' reads as 42, so integer parsing tolerates surrounding spaces. The stored 's'
        // reads as true for the bool.
        Assert.Equal(42, await ini.FindIntBySectionAndKey("TESTE", "INTEIRO", 0));
        Assert.True(await ini.FindBoolBySectionAndKey("TESTE", "BOOL", false));
        Assert.Equal(1.5, await ini.FindDoubleBySectionAndKey("TESTE", "DOUBLE", 0));
        Assert.Equal(2.25m, await ini.FindDecimalBySectionAndKey("TESTE", "DECIMAL", 0));

        // Each typed reader returns the given default for a missing key instead of throwing.
        Assert.Equal("padrao", await ini.FindBySectionAndKey("TESTE", "FALTA", "padrao"));
        Assert.Equal(7, await ini.FindIntBySectionAndKey("TESTE", "FALTA", 7));
        Assert.False(await ini.FindBoolBySectionAndKey("TESTE", "FALTA", false));

        var inteiro = await Assert.ThrowsAsync<IniParseException<int>>(() => ini.FindIntBySectionAndKey("TESTE", "RUIM", 0));
        Assert.Contains("abc", inteiro.Message);
        Assert.Contains("RUIM", inteiro.Message);
        // The bool failure is typed on string, while the int, double and decimal failures use
        // their target type.
        await Assert.ThrowsAsync<IniParseException<string>>(() => ini.FindBoolBySectionAndKey("TESTE", "RUIM", false));
        await Assert.ThrowsAsync<IniParseException<double>>(() => ini.FindDoubleBySectionAndKey("TESTE", "RUIM", 0));
        await Assert.ThrowsAsync<IniParseException<decimal>>(() => ini.FindDecimalBySectionAndKey("TESTE", "RUIM", 0));
    }

    [Fact]
    public async Task Repositorios_CfgCntGrw_SobreOdbc()
    {
        await using var api = await ExemploApi.Inicia(Banco.Novo("repositorios"));
        using var scope = Escopo(api);
        var servicos = scope.ServiceProvider;

        var cfg = servicos.GetRequiredService<ICfgRepository>();
        Assert.True(await cfg.Get());
        // This test inserts nothing, so these values come from the database as Banco.Novo creates
        // it.
        Assert.Equal("11222333000181", await cfg.GetCnpj());
        Assert.Equal("EMPRESA EXEMPLO", await cfg.GetEmpresa());

        var cnt = servicos.GetRequiredService<ICntRepository>();
        // Each key has its own counter. Two calls on "TST" with 0 give 1 and then 2, while the
        // same key with 1 starts a separate sequence at 1.
        Assert.Equal(1, await cnt.GenerateNext("TST", 0));
        Assert.Equal(2, await cnt.GenerateNext("TST", 0));
        Assert.Equal(1, await cnt.GenerateNext("TST", 1));

        var login = servicos.GetRequiredService<ILoginRepository>();
        var agora = new DateTime(2026, 12, 10, 8, 30, 0);
        await login.Add(new Grw { GrwGuid = "novo-token", GrwStatus = "A", GrwUsrLogin = "ALNORA", GrwDthr = agora, GrwGrSesId = 5 });
        var grw = await login.FindByToken("novo-token");
        // The round trip keeps every field, including the exact DateTime. An unknown token gives
        // null.
        Assert.Equal(("A", "ALNORA", agora, 5), (grw.GrwStatus, grw.GrwUsrLogin, grw.GrwDthr, grw.GrwGrSesId));
        Assert.Null(await login.FindByToken("outro"));
    }
}
