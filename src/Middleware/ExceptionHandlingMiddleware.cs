/*
 * Turns exceptions thrown further down the request pipeline into JSON error responses. InvokeAsync
 * awaits the next delegate inside a try block: an XAuthTokenNotProvidedException becomes a 401
 * with the Unauthorized resource text, and any other exception becomes a 500 with the
 * UnexpectedError text. Both cases go through HandleExceptionAsync, which sets the content type
 * and status code, serializes an ApiResponse and writes it as the body.
 */
using APIUtils.Exceptions;
using APIUtils.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace APIUtils.Middleware
{
    public class ExceptionHandlingMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ILogger<ExceptionHandlingMiddleware> _logger;

        public ExceptionHandlingMiddleware(RequestDelegate next, ILogger<ExceptionHandlingMiddleware> logger)
        {
            _next = next;
            _logger = logger;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            try
            {
                await _next(context);
            }            
            catch (XAuthTokenNotProvidedException ex)
            {
                // This catch must stay above the general Exception catch, since that one would
                // otherwise take the token exception as well.
                await HandleExceptionAsync(context, ex, HttpStatusCode.Unauthorized, Resource.Unauthorized);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(context, ex, HttpStatusCode.InternalServerError, Resource.UnexpectedError);
            }
        }

        private async Task HandleExceptionAsync(HttpContext context, Exception ex, HttpStatusCode statusCode, string message)
        {
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = (int)statusCode;

            // The exception's own message travels in the body next to the fixed resource text.
            var response = new ApiResponse(context.Response, (int)statusCode, message, ex.Message);
            var json = JsonSerializer.Serialize(response);
            try
            {
                await context.Response.WriteAsync(json);
            }
            catch (Exception jsonEx)
            {
                _logger.LogError(jsonEx,"{UnexpectedError}: {Message}", Resource.UnexpectedError, jsonEx.Message);
            }
        }
    }
}
