/*
 * Ensures the tenants service has a connection before the rest of the pipeline runs, calling
 * LoadTenantAtual with an empty string when GetConnection returns null.
 */
using APIUtils.Exceptions;
using APIUtils.Tenants.Interface;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace APIUtils.Middleware
{
    public class TenantMiddleware
    {
        private readonly RequestDelegate _next;

        public TenantMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// The service arrives as an InvokeAsync parameter, so ASP.NET Core resolves it on each
        /// request.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, ITenantsService tenantsService)
        {
            if (tenantsService.GetConnection() == null)
            {
                tenantsService.LoadTenantAtual("");
            }
            
            await _next(context);
        }
    }
}
