/*
 * Captures, per request, the auth token header, the INTEGRACAO header and the client IP address
 * from the current HttpContext, read once in the constructor.
 */
using System.Net;
using APIUtils.Constants;
using Microsoft.AspNetCore.Http;

namespace APIUtils.Rest;

    public class RequestContext {

        public RequestContext(IHttpContextAccessor contextAccessor) {
            XAuthToken = (string) contextAccessor.HttpContext!.Request.Headers[RequestParamNames.XAuthToken]!;
            IpAddress  = GetClientIpAddress(contextAccessor.HttpContext)!;
            Integracao = (string) contextAccessor.HttpContext!.Request.Headers["INTEGRACAO"]!;
        }

        public string XAuthToken { get; private set; }

        public string IpAddress { get; private set; }

        public string Integracao { get; private set; }

        private static string? GetClientIpAddress(HttpContext httpContext) {

            IPAddress? ip = httpContext.Connection.RemoteIpAddress;
            // An IPv4 client reached over a dual-stack socket shows up as ::ffff:a.b.c.d; mapping
            // it back returns plain a.b.c.d text.
            if (ip != null && ip.IsIPv4MappedToIPv6) {
                ip = ip.MapToIPv4();
            }

            return ip?.ToString() ?? null;
        }
    }
