/*
 * Exercises the example API's request handling over HTTP. It covers the X-AUTH-TOKEN check against
 * GRW rows, the request and response log written to NWA and LWL, and the 500 ApiResponse produced
 * when a controller action or a middleware throws. It also calls ExemploRequestLogger directly,
 * with a next step that throws, to check that the response body stream is put back.
 */
using APIUtils.Logging;
using Example;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace APIUtils.Tests;

/// <summary>
/// Pedidos à API de exemplo: X-AUTH-TOKEN, log de requisições, respostas e erros em ApiResponse.
/// </summary>
public class RequestTests
{
    /// <summary>
    /// 'valido' is active and current, 'ontem' is active but a day old, and 'finalizado' is current
    /// but has status 'F'; 'outro', used below, is never inserted.
    /// </summary>
    private static string BancoComTokens(string nome)
    {
        var banco = Banco.Novo(nome);
        Banco.Executa(banco,
            "INSERT INTO GRW (GRW_GUID, GRW_STATUS, GRW_DTHR) VALUES ('valido', 'A', NOW())",
            "INSERT INTO GRW (GRW_GUID, GRW_STATUS, GRW_DTHR) VALUES ('ontem', 'A', NOW() - INTERVAL 1 DAY)",
            "INSERT INTO GRW (GRW_GUID, GRW_STATUS, GRW_DTHR) VALUES ('finalizado', 'F', NOW())");
        return banco;
    }

    [Fact]
    public async Task XAuthToken_ChecaEValidaOsCaminhosDaApi()
    {
        await using var api = await ExemploApi.Inicia(BancoComTokens("token"));

        var semToken = await api.Get("/api/exemplo/empresa");
        Assert.Equal(401, semToken["StatusCodigo"]!.GetValue<int>());
        Assert.Equal("Não autorizado.", semToken["Mensagem"]!.GetValue<string>());
        Assert.Equal("O token de acesso (X-AUTH-TOKEN) não foi informado.", semToken["Detalhes"]![0]!.GetValue<string>());

        Assert.Equal("Token inválido: outro", (await api.Get("/api/exemplo/empresa", "outro"))["Mensagem"]!.GetValue<string>());
        // A day-old token and one with status 'F' both get "Token expirado", while an unknown
        // token gets "Token inválido".
        Assert.Equal("Token expirado: ontem", (await api.Get("/api/exemplo/empresa", "ontem"))["Mensagem"]!.GetValue<string>());
        Assert.Equal("Token expirado: finalizado", (await api.Get("/api/exemplo/empresa", "finalizado"))["Mensagem"]!.GetValue<string>());
        Assert.Equal(200, (await api.Get("/api/exemplo/empresa", "valido"))["statusCodigo"]!.GetValue<int>());

        // The publico route answers without any token.
        var publico = await api.Get("/api/exemplo/publico/cnpj");
        Assert.Equal("11222333000181", publico["resultado"]!.GetValue<string>());
    }

    [Fact]
    public async Task LogDeRequisicao_GravaNwaELwl_SalvoQuandoAIniDesliga()
    {
        var banco = BancoComTokens("log");
        await using var api = await ExemploApi.Inicia(banco);

        await api.Get("/api/exemplo/empresa", "valido");

        // One logged request writes two NWA rows: 1 is the request, whose NWA_XML is empty for
        // this GET, and 2 is the response JSON; the LWL row links them through ENVIO 1 and RETORNO
        // 2.
        var nwa = Banco.Linhas(banco, "SELECT NWA_ID, NWA_DESCRICAO, NWA_XML FROM NWA ORDER BY NWA_ID");
        Assert.Equal(2, nwa.Count);
        Assert.Equal("1|REQUEST|", nwa[0]);
        Assert.StartsWith("2|RESPONSE|{\"statusCodigo\":200", nwa[1]);
        Assert.Contains("EMPRESA EXEMPLO", nwa[1]);
        Assert.Equal(["1|/api/exemplo/empresa|GET|1|2|ALNORA"],
            Banco.Linhas(banco, "SELECT LWL_ID, LWL_URL, LWL_METHOD, LWL_NWA_ID_ENVIO, LWL_NWA_ID_RETORNO, LWL_USR_LOGIN FROM LWL"));

        // With INI CADGF/LOGASOERRO set to 'S', a successful request adds nothing to NWA or LWL;
        // the INI value is picked up without restarting the API.
        Banco.Executa(banco, "INSERT INTO INI (INI_ING_COD, INI_COD, INI_VALOR) VALUES ('CADGF', 'LOGASOERRO', 'S')");
        await api.Get("/api/exemplo/empresa", "valido");

        Assert.Equal(2, Banco.Linhas(banco, "SELECT NWA_ID FROM NWA").Count);
        Assert.Single(Banco.Linhas(banco, "SELECT LWL_ID FROM LWL"));

        // Falha adiante: o corpo original da resposta volta ao contexto, para quem escreve depois
        var original = new MemoryStream();
        // The context has its own MemoryStream as the body, so the assertion can tell whether the
        // logger put back this very stream after next threw.
        var contexto = new DefaultHttpContext { Request = { Path = "/api/exemplo/falha" }, Response = { Body = original } };
        // The logger is built by hand around a next step that always throws, with a no-op logger
        // and the running app's scope factory.
        var registrador = new ExemploRequestLogger(_ => throw new InvalidOperationException("falha"),
            NullLogger<RequestLoggerMiddlewareBase>.Instance, api.App.Services.GetRequiredService<IServiceScopeFactory>());
        await Assert.ThrowsAsync<InvalidOperationException>(() => registrador.InvokeAsync(contexto));
        Assert.Same(original, contexto.Response.Body);
    }

    [Fact]
    public async Task Erros_RespondemApiResponse500()
    {
        var banco = BancoComTokens("erro");
        await using var api = await ExemploApi.Inicia(banco);

        // Falha na ação: GlobalExceptionFilter
        Banco.Executa(banco, "DROP TABLE INI");
        var acao = await api.Get("/api/exemplo/ini/CADGF/LOGASOERRO", "valido");
        Assert.Equal(500, acao["statusCodigo"]!.GetValue<int>());
        Assert.Equal("Erro inesperado", acao["mensagem"]!.GetValue<string>());
        Assert.Contains("Erro Ini FindBySectionAndKey: CADGF, LOGASOERRO", acao["detalhes"]![0]!.GetValue<string>());

        // Falha num middleware: ExceptionHandlingMiddleware
        Banco.Executa(banco, "DROP TABLE GRW");
        // GRW, dropped after INI on the same running API, makes the token check fail before any
        // action runs; this 500 carries PascalCase keys.
        var middleware = await api.Get("/api/exemplo/empresa", "valido");
        Assert.Equal(500, middleware["StatusCodigo"]!.GetValue<int>());
        Assert.Equal("Erro inesperado", middleware["Mensagem"]!.GetValue<string>());
        Assert.StartsWith("Erro ao salvar Grw FindByToken: valido", middleware["Detalhes"]![0]!.GetValue<string>());
    }
}
