/*
 * Rejects HTTP requests that lack an auth token header or send it empty, and otherwise passes them
 * to the next middleware. Two public static path lists, shared by every instance, decide which
 * requests are checked. An empty check list means every path is checked, and a match in the ignore
 * list always exempts the path.
 */
using APIUtils.Constants;
using APIUtils.Exceptions;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace APIUtils.Middleware
{
    public class XAuthTokenCheckMiddleware
    {
        private readonly RequestDelegate _next;
        public static List<string> PathSegmentsToCheck { get; set; } = new List<string>() { };
        public static List<string> PathSegmentsToIgnore { get; set; } = new List<string>() { };

        public XAuthTokenCheckMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            var requestPath = context.Request.Path.Value;
            // This is a substring test, not a segment match: with PathSegmentsToCheck = ["/api"],
            // the path "/v1/api/x" is checked. A null path matches nothing, so when the list is
            // non-empty such a request goes unchecked.
            var shouldIncludeToken = PathSegmentsToCheck.Count == 0 || PathSegmentsToCheck.Any(segment => requestPath != null && requestPath.Contains(segment));
            var shouldIgnoreToken = PathSegmentsToIgnore.Count > 0 && PathSegmentsToIgnore.Any(segment => requestPath != null && requestPath.Contains(segment));
            
            if (shouldIncludeToken && !shouldIgnoreToken)
            {
                // A missing header and an empty header both throw the same exception, and the
                // request never reaches _next.
                if (!context.Request.Headers.TryGetValue(RequestParamNames.XAuthToken, out var xAuthToken))
                    throw new XAuthTokenNotProvidedException();
                if (string.IsNullOrEmpty(xAuthToken))
                    throw new XAuthTokenNotProvidedException();
            }

            await _next(context);
        }
    }
}
