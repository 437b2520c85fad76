/*
 * Runs a REST client against a real in-process ASP.NET Core server bound to a free loopback port.
 * The tests cover every HTTP verb, the query and path helpers, custom headers, JSON bodies,
 * failure statuses, content-type checks and connection errors. The echo route returns the method,
 * the path with its query, the X-Teste header and any JSON body as an Eco record, so each
 * assertion compares what the client sent with what arrived. The last test frees a port before
 * using it, so the client reaches nothing and its wrapping exception can be checked.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using APIUtils.Exceptions;
using APIUtils.ExtensionMethods;
using APIUtils.Rest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace APIUtils.Tests;

public class RestClientTests
{
    /// <summary>
    /// Shape the echo route returns. Corpo is null when the request carried no body.
    /// </summary>
    public record Eco(string Metodo, string Caminho, string? Cabecalho, JsonNode? Corpo);

    /// <summary>
    /// Vazio stays null in the query test, and the expected query string has no entry for it, so
    /// null properties are left out.
    /// </summary>
    private class Filtro : QueryStringObject
    {
        public string? NomeCliente { get; set; }
        public int? Codigo { get; set; }
        public string? Vazio { get; set; }
    }

    /// <summary>Um servidor mínimo em 127.0.0.1 que ecoa o pedido.</summary>
    private static async Task<WebApplication> Servidor()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the system choose a free port. servidor.Urls.First() reads the actual
        // address after StartAsync.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        app.MapGet("/arquivo/{tipo}", (string tipo) => tipo == "pdf"
            ? Results.Bytes("%PDF-1.4"u8.ToArray(), "application/pdf")
            : Results.Json(new { tipo }));
        app.MapGet("/falta", () => Results.NotFound());
        app.MapGet("/erro", () => Results.Text("<html>Erro interno</html>", "text/html", statusCode: 500));
        // Map accepts any method. The body is parsed only when ContentLength is above zero, so a
        // PUT without a body echoes a null Corpo.
        app.Map("/eco/{**resto}", async (HttpRequest r) => Results.Json(new Eco(r.Method, r.Path + r.QueryString,
            r.Headers["X-Teste"].FirstOrDefault(),
            r.ContentLength > 0 ? await JsonNode.ParseAsync(r.Body) : null)));
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task RestClient_CadaMetodoComCorpoJsonECabecalhos()
    {
        await using var servidor = await Servidor();
        var cliente = new RestClient(servidor.Urls.First());
        cliente.AddHeader("X-Teste", "sim");
        var corpo = new { NomeCliente = "Ana" };

        var get = await cliente.Get<Eco>("/eco/a");
        Assert.Equal(new Eco("GET", "/eco/a", "sim", null), get);
        Assert.True(cliente.Success);
        // The expected query shows camelCase names, a space as %20 and & as %26, with the null
        // Vazio omitted.
        Assert.Equal("/eco/q?nomeCliente=Ana%20%26%20Cia&codigo=5",
            (await cliente.GetWithQueryString<Eco>("/eco/q", new Filtro { NomeCliente = "Ana & Cia", Codigo = 5 }.ToQueryString()))!.Caminho);
        Assert.Equal("/eco/p/1", (await cliente.GetWithPathParam<Eco>("/eco/p", "1"))!.Caminho);
        Assert.Equal("/eco/p/1/2", (await cliente.GetWithPathParams<Eco>("/eco/p", "1", "2"))!.Caminho);

        var post = await cliente.Post<Eco>("/eco/novo", corpo);
        Assert.Equal(("POST", "Ana"), (post!.Metodo, post.Corpo!["nomeCliente"]!.GetValue<string>()));
        // An id passed to Put is appended as a path segment, so "/eco/itens" with 7 is sent to
        // "/eco/itens/7".
        var put = await cliente.Put<Eco>("/eco/itens", 7, corpo);
        Assert.Equal(("PUT", "/eco/itens/7", "Ana"), (put!.Metodo, put.Caminho, put.Corpo!["nomeCliente"]!.GetValue<string>()));
        Assert.Equal("Ana", (await cliente.Put<Eco>("/eco/itens", corpo))!.Corpo!["nomeCliente"]!.GetValue<string>());
        Assert.Null((await cliente.Put<Eco>("/eco/itens"))!.Corpo);
        var delete = await cliente.Delete<Eco>("/eco/itens", corpo);
        Assert.Equal(("DELETE", "Ana"), (delete!.Metodo, delete.Corpo!["nomeCliente"]!.GetValue<string>()));

        // Failure statuses return null instead of throwing, and StatusCode and NotSuccess then
        // describe the last call. This holds even when /erro answers 500 with an HTML body.
        Assert.Null(await cliente.Get<Eco>("/falta"));
        Assert.Equal(HttpStatusCode.NotFound, cliente.StatusCode);
        Assert.True(cliente.NotSuccess);
        Assert.Null(await cliente.Get<Eco>("/erro"));
        Assert.Equal(HttpStatusCode.InternalServerError, cliente.StatusCode);
    }

    [Fact]
    public async Task GetHttpContent_DizSeEJsonOuPdf()
    {
        await using var servidor = await Servidor();
        var cliente = new RestClient(servidor.Urls.First());

        var pdf = await cliente.GetHttpContent("/arquivo", "pdf");
        Assert.True(pdf.IsPdf());
        Assert.False(pdf.IsJson());
        Assert.Equal("%PDF-1.4", await pdf.ReadAsStringAsync());
        var json = await cliente.GetHttpContent("/arquivo", "json");
        Assert.True(json.IsJson());
        Assert.False(json.IsPdf());
    }

    [Fact]
    public async Task RestClient_SemServidor_LancaRestClientException()
    {
        // Binding to port 0 and then stopping yields a port number with nothing listening, so the
        // connection is refused and wrapped as a RestClientException.
        var ouvinte = new TcpListener(IPAddress.Loopback, 0);
        ouvinte.Start();
        var porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
        ouvinte.Stop();

        var erro = await Assert.ThrowsAsync<RestClientException>(() => new RestClient($"http://127.0.0.1:{porta}").Get<Eco>("/eco"));
        Assert.StartsWith($"Erro ao acessar http://127.0.0.1:{porta}/eco: ", erro.Message);
        Assert.IsType<HttpRequestException>(erro.InnerException);
    }
}
