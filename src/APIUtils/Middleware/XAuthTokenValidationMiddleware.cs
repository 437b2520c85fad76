/*
 * Rejects requests whose X-Auth-Token header is unknown, inactive or not issued today, but only
 * for paths selected by two static lists of substrings. An empty check list means every path is
 * checked, and a match in the ignore list always wins. The token is looked up in a DI scope whose
 * tenant is loaded from the request headers. A failure ends the request with a 401 JSON body, and
 * a success passes it to the next middleware.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using APIUtils.Constants;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Rest;
using System.Net;
using APIUtils.Tenants.Interface;

namespace APIUtils.Middleware;

public class XAuthTokenValidationMiddleware
{
    /// <summary>
    /// Static, so the lists are shared by every instance and must be filled before requests arrive;
    /// entries are matched as substrings of the path.
    /// </summary>
    public static List<string> PathSegmentsToCheck { get; set; } = new();
    public static List<string> PathSegmentsToIgnore { get; set; } = new();
    private readonly RequestDelegate _next;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<XAuthTokenValidationMiddleware> _logger;

    public XAuthTokenValidationMiddleware(RequestDelegate next, IServiceProvider serviceProvider, ILogger<XAuthTokenValidationMiddleware> logger)
    {
        _next = next;
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var path = context.Request.Path.Value; // e.g. /api/v1/agendamentomedico/consultarinfopaciente

        bool shouldCheckPath = false;

        foreach (var checkSegment in PathSegmentsToCheck)
        {
            if (path.Contains(checkSegment))
            {
                shouldCheckPath = true;
                break;
            }
        }

        // Example: check list ["/agendamento"], ignore list ["/consultar"], and a path such as
        // /api/v1/agendamentomedico/consultarinfopaciente matches both, so it is not checked.
        bool shouldIgnorePath = PathSegmentsToIgnore.Count > 0 && path != null && PathSegmentsToIgnore.Any(path.Contains);

        if ((shouldCheckPath || PathSegmentsToCheck.Count == 0) && !shouldIgnorePath)
        {
            // When the header is absent, the cast of empty StringValues yields null, and that is
            // passed to FindByToken.
            var xAuthToken = (string)context.Request.Headers[RequestParamNames.XAuthToken];

            using var scope = _serviceProvider.CreateScope();
            var scopedServiceProvider = scope.ServiceProvider;
            var tenantsService = scopedServiceProvider.GetRequiredService<ITenantsService>();
            // The tenant is loaded before the login repository is resolved and used, both within
            // the same scope.
            tenantsService.LoadTenantByHeader(context.Request.Headers);

            var loginRepository = scopedServiceProvider.GetRequiredService<ILoginRepository>();
            var grw = await loginRepository.FindByToken(xAuthToken);
            if (grw == null)
            {
                await HandleExceptionAsync(context, HttpStatusCode.Unauthorized, Resource.XAuthTokenInvalid + xAuthToken);
                return;
            }
            if (grw.GrwStatus != GrwStatus.Active) // A = Código do usuário estar Ativado
            {
                await HandleExceptionAsync(context, HttpStatusCode.Unauthorized, Resource.XAuthTokenExpired + xAuthToken);
                return;
            }
            // Only the calendar day is compared with the server's local date, so a token issued
            // yesterday fails even a minute after midnight.
            if (grw.GrwDthr.Date != DateTime.Today)
            {
                await HandleExceptionAsync(context, HttpStatusCode.Unauthorized, Resource.XAuthTokenExpired + xAuthToken);
                return;
            }
        }

        await _next(context);
    }

    /// <summary>
    /// Writes an ApiResponse JSON body with the given status and does not call the next middleware;
    /// if the write fails, the error is only logged.
    /// </summary>
    private async Task HandleExceptionAsync(HttpContext context, HttpStatusCode statusCode, string message)
    {
        context.Response.ContentType = "application/json";
        context.Response.StatusCode = (int)statusCode;

        var response = new ApiResponse(context.Response, (int)statusCode, message);

        try
        {
            await context.Response.WriteAsync(System.Text.Json.JsonSerializer.Serialize(response));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{UnexpectedError}: {Message}", Resource.UnexpectedError, ex.Message);
        }
    }
}
