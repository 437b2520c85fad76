/*
 * Gives the base request-logging middleware a path filter and two hooks. The hooks write one
 * information entry when a request arrives (method, path, IP) and one when it answers (method,
 * status code).
 */
using APIUtils.Logging;

namespace Example;

public class ExemploRequestLogger(RequestDelegate next, ILogger<RequestLoggerMiddlewareBase> logger,
    IServiceScopeFactory serviceScopeFactory) : RequestLoggerMiddlewareBase(next, logger, serviceScopeFactory)
{
    /// <summary>
    /// StartsWith(string) is case-sensitive and culture-sensitive, so a path such as /API/x does
    /// not match.
    /// </summary>
    protected override bool ShouldGenerateLog(string path) => path.StartsWith("/api/");

    protected override void OnRequestEntry(RequestLoggerInfo.Request info)
    {
        info.Logger.LogInformation("{Method} {Path} de {Ip}", info.Method, info.Path, info.Ip);
    }

    protected override Task OnResponseReturn(RequestLoggerInfo.Response info)
    {
        info.Logger.LogInformation("{Method} respondeu {StatusCode}", info.Method, info.StatusCode);
        return Task.CompletedTask;
    }
}
