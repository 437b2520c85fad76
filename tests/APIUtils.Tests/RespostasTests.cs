/*
 * Checks that each error helper of the base controller builds a response with the expected status
 * code, message and detail. It also checks that the request context reports the client IP in plain
 * form. A small subclass exposes all nine helpers through one method, so one test can compare them
 * in a fixed order.
 */
using System.Net;
using APIUtils.Controllers;
using APIUtils.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace APIUtils.Tests;

public class RespostasTests
{
    /// <summary>
    /// The helpers are reached only through a controller instance, so this subclass passes the same
    /// context to the accessor and to ControllerContext.
    /// </summary>
    private class Controlador : BaseController
    {
        public Controlador(HttpContext context) : base(new HttpContextAccessor { HttpContext = context })
        {
            ControllerContext = new ControllerContext { HttpContext = context };
        }

        public ApiResponse[] Todas(Exception ex) =>
        [
            Error(ex, HttpStatusCode.Conflict, "r"), Error(ex, null), BadRequest(ex), Unauthorized(ex), Forbidden(ex),
            NotFound(ex), MissingData(ex), UnexpectedError(ex), PowerBuilderError(ex)
        ];
    }

    [Fact]
    public void BaseController_RespondeCadaCasoComSeuStatusEMensagem()
    {
        var context = new DefaultHttpContext();
        var controlador = new Controlador(context);
        var ex = new Exception("detalhe");

        // Each response becomes a tuple. Detalhes?.Single() yields null when there are no details
        // and fails when there is more than one, so the comparison also pins the detail count.
        var respostas = controlador.Todas(ex).Select(r => (r.StatusCodigo, r.Mensagem, r.Detalhes?.Single())).ToList();
        Assert.Equal(
        [
            (409, "detalhe", null), (500, "detalhe", null), (400, "Requisição inválida.", "detalhe"),
            (401, "Não autorizado.", "detalhe"), (403, "Acesso negado.", "detalhe"),
            (404, "Registro não encontrado.", "detalhe"), (422, "Dados obrigatórios não informados.", "detalhe"),
            (500, "Erro inesperado", "detalhe"), (500, "Erro no PowerBuilder.", "detalhe")
        ], respostas);
        // The shared context's status is 500 once the list is built, the same code as the last
        // entry, PowerBuilderError.
        Assert.Equal(500, context.Response.StatusCode);
        Assert.Equal("Conflict", controlador.Todas(ex)[0].StatusDescricao);

        // O IP do cliente: IPv4 (também mapeado em IPv6) e IPv6
        var ips = new[] { "::ffff:10.1.2.3", "::1" }.Select(ip =>
        {
            // Select is lazy, so each assignment runs just before its read while Assert.Equal
            // enumerates. The IPv4-mapped address is expected back as dotted IPv4, and "::1" stays
            // as is.
            context.Connection.RemoteIpAddress = IPAddress.Parse(ip);
            return new RequestContext(new HttpContextAccessor { HttpContext = context }).IpAddress;
        });
        Assert.Equal(["10.1.2.3", "::1"], ips);
    }
}
