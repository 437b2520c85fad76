/*
 * Holds the values a request-logging middleware captures for one HTTP call. Request stores the
 * client IP, path, method, headers, body, query string and a logger. Response stores the method,
 * status code, a body stream and its text, an Lwl value, a service scope and a logger. Both read
 * the HttpContext once, in their constructors, and expose the values read-only. Header, body and
 * query texts that are blank are stored as null.
 */
using APIUtils.Database.Smart.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace APIUtils.Logging;

public class RequestLoggerInfo
{
    /// <summary>
    /// Turns "", "   " and null into null and returns any other text unchanged.
    /// </summary>
    private static string? ValueOrNullIfEmptyOrWhitespace(string? input)
    {
        if (!string.IsNullOrWhiteSpace(input))
            return input;

        return null;
    }

    public class Request
    {
        public Request(HttpContext context,
            string? headers,
            string? requestBody,
            ILogger<RequestLoggerMiddlewareBase> logger)
        {
            // RemoteIpAddress can be null, for example on in-process test hosts, so Ip is then
            // null.
            Ip = context.Connection.RemoteIpAddress?.ToString();
            Path = context.Request.Path;
            Method = context.Request.Method;
            Headers = ValueOrNullIfEmptyOrWhitespace(headers);
            RequestBody = ValueOrNullIfEmptyOrWhitespace(requestBody);
            // An absent query string and a bare "?" with nothing after it are both stored as null.
            QueryString = ValueOrNullIfEmptyOrWhitespace(context.Request.QueryString.Value);
            Logger = logger;
        }
        public string? Ip { get; private set; }
        public string Path { get; private set; }
        public string Method { get; private set; }
        public string? Headers { get; private set; }
        public string? RequestBody { get; private set; }
        public string? QueryString { get; private set; }
        public ILogger<RequestLoggerMiddlewareBase> Logger { get; private set; }
    }

    public class Response
    {
        public Response(HttpContext context,
            MemoryStream responseBodyStream,
            string? responseBody,
            Lwl? lwl,
            IServiceScope scope,
            ILogger<RequestLoggerMiddlewareBase> logger)
        {
            Method = context.Request.Method;
            // Read when this object is built, so the status code is whatever the response holds at
            // that moment.
            StatusCode = context.Response.StatusCode;
            // The same stream instance is kept, not a copy.
            ResponseBodyStream = responseBodyStream;
            ResponseBody = ValueOrNullIfEmptyOrWhitespace(responseBody);
            Lwl = lwl;
            Scope = scope;
            Logger = logger;
        }
        public string Method { get; private set; }
        public int StatusCode { get; private set; }
        public MemoryStream ResponseBodyStream { get; private set; }
        public string? ResponseBody { get; private set; }
        public Lwl? Lwl { get; private set; }
        public IServiceScope Scope { get; private set; }
        public ILogger<RequestLoggerMiddlewareBase> Logger { get; private set; }
    }
}
