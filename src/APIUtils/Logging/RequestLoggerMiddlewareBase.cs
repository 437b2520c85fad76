/*
 * Logs selected HTTP requests and their responses to the tenant's database, with subclasses
 * choosing which paths are logged and reacting at two points. For a logged path, it buffers the
 * JSON request body, collects the headers and redirects the response into a memory stream. It then
 * calls OnRequestEntry, runs the rest of the pipeline and reads back the captured response. In a
 * fresh DI scope it loads the tenant from the request headers and checks an INI setting; when that
 * setting is False it builds a log record, passes it to OnResponseReturn and only then adds and
 * commits it. The captured bytes are finally copied to the client's original stream.
 */
using APIUtils.Constants;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Settings;
using APIUtils.Tenants.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace APIUtils.Logging;

public abstract class RequestLoggerMiddlewareBase
{
    private readonly RequestDelegate next;
    /// <summary>
    /// Services are resolved from a new scope on each logged request instead of being injected,
    /// because the middleware instance is created once for the app's lifetime.
    /// </summary>
    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly ILogger<RequestLoggerMiddlewareBase> logger;

    protected RequestLoggerMiddlewareBase(RequestDelegate next, ILogger<RequestLoggerMiddlewareBase> logger,
        IServiceScopeFactory serviceScopeFactory)
    {
        this.next = next;
        this.serviceScopeFactory = serviceScopeFactory;
        this.logger = logger;
    }

    /// <summary>
    /// Consulted only for paths that the built-in ShouldIgnorePath list does not already skip.
    /// </summary>
    protected abstract bool ShouldGenerateLog(string path);
    protected abstract void OnRequestEntry(RequestLoggerInfo.Request info);
    protected abstract Task OnResponseReturn(RequestLoggerInfo.Response info);

    public async Task InvokeAsync(HttpContext context)
    {
        // Ignored paths go straight down the pipeline with no buffering and no response
        // redirection.
        if (ShouldIgnorePath(context.Request.Path) || !ShouldGenerateLog(context.Request.Path))
        {
            await next(context);
            return;
        }
        using var responseBodyStream = new MemoryStream();
        var originalBodyStream = context.Response.Body;

        try
        {
            // Request
            var request = context.Request;
            // Buffering lets the body be read here and rewound, so later middleware and model
            // binding can still read it.
            request.EnableBuffering();
            var requestBody = string.Empty;
            // Only JSON bodies with a positive declared length are captured; a request with no
            // Content-Length header leaves requestBody empty.
            if (request.ContentLength > 0 && request.ContentType != null && request.ContentType.Contains("application/json"))
            {
                request.Body.Position = 0;
                // leaveOpen is true so that disposing the reader does not close the request
                // stream.
                using (var reader = new StreamReader(request.Body, System.Text.Encoding.UTF8, false, -1, true))
                {
                    requestBody = await reader.ReadToEndAsync();
                }
                // Rewinding again hands the body to downstream code from its start.
                request.Body.Position = 0;
            }

            // Each header becomes one "Key: Value" line; a header with several values shows them
            // joined as StringValues prints them.
            string headers = string.Join(Environment.NewLine,
                request.Headers.Select(h => $"{h.Key}: {h.Value}"));

            // Response
            context.Response.Body = responseBodyStream;

            // A blank or whitespace body is stored as null in the database record.
            var finalRequestBody = string.IsNullOrWhiteSpace(requestBody) ? null : requestBody;
            var requestInfo = new RequestLoggerInfo.Request(context, headers, requestBody, logger);
            OnRequestEntry(requestInfo);

            await next(context);

            // The memory stream sits at its end after the pipeline writes, so it is rewound to
            // read the body.
            context.Response.Body.Seek(0, SeekOrigin.Begin);
            var responseBody = await new StreamReader(context.Response.Body).ReadToEndAsync();
            // Rewound once more so the final CopyToAsync sends the whole body and not an empty
            // tail.
            context.Response.Body.Seek(0, SeekOrigin.Begin);

            try
            {
                using var scope = serviceScopeFactory.CreateScope();
                var scopedServiceProvider = scope.ServiceProvider;
                var tenantsService = scopedServiceProvider.GetRequiredService<ITenantsService>();
                // The tenant is loaded from the request headers before the INI and repository
                // lookups in this scope.
                tenantsService.LoadTenantByHeader(request.Headers);

                var iniService = scopedServiceProvider.GetRequiredService<IIniService>();
                // The lookup is given BooleanChar.False as its default, and a record is written
                // only when the result equals BooleanChar.False.
                var insereLog = await iniService.FindBySectionAndKey("CADGF", "LOGASOERRO", BooleanChar.False);
                if (insereLog == BooleanChar.False)
                {
                    var loggerRepository = scopedServiceProvider.GetRequiredService<ILoggerRepository>();
                    Lwl lwl = await loggerRepository.InsertNwaLwl(request.Path, request.Method, finalRequestBody, responseBody);

                    // The hook receives the scope and the unsaved record, and runs before Add and
                    // Commit, so any changes it makes to lwl are persisted.
                    var responseInfo = new RequestLoggerInfo.Response(context, responseBodyStream, responseBody, lwl, scope, logger);
                    await OnResponseReturn(responseInfo);

                    loggerRepository.Add(lwl);
                    await loggerRepository.Commit();
                }
            }
            catch (Exception ex)
            {
                // Database logging failures are only logged; the client still receives the
                // captured response below.
                logger.LogError(ex, "{Msg}", Resource.ErrorWritingRequestLogsToDatabase);
            }

            await responseBodyStream.CopyToAsync(originalBodyStream);
        }
        finally
        {
            // Runs whether or not the pipeline threw, so later middleware never sees the disposed
            // memory stream as the body.
            context.Response.Body = originalBodyStream;
            responseBodyStream?.Dispose();
        }
    }

    protected static bool IsScalarDocEndpoint(string path)
    {
        // Substring match anywhere in the path, so any path containing these segments counts.
        return path.Contains("/scalar/") || path.Contains("/openapi/");
    }

    private static bool ShouldIgnorePath(string path)
    {
        // The root path and any path containing "favicon" are never logged, whatever
        // ShouldGenerateLog returns.
        return IsScalarDocEndpoint(path) || path == "/" || path.Contains("favicon");
    }

    /// <summary>
    /// Builds a fresh options object on every call: names match case-insensitively, trailing commas
    /// and numbers quoted as strings are accepted when reading, and null properties are omitted
    /// when writing.
    /// </summary>
    protected static JsonSerializerOptions CreateDefaultJsonOptions()
    {
        return new JsonSerializerOptions
        {
            AllowTrailingCommas = true,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };
    }
}
