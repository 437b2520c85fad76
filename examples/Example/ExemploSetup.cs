/*
 * Starts the example API on ApplicationSetupBase. It passes the name, version and description,
 * plus options that enable UseAuthToken for /api/ paths, with /api/exemplo/publico ignored. It
 * registers ExemploMigrationApi as the scoped IMigrationApi, adds the request-logging middleware
 * and leaves the database context and filters empty.
 */
using APIUtils.Migrations;
using APIUtils.Setup;
using Microsoft.AspNetCore.Mvc;

namespace Example;

/// <summary>
/// Início da API de exemplo: o que cabe a uma API construída sobre a APIUtils.
/// </summary>
public class ExemploSetup(string[] args) : ApplicationSetupBase(args, ApiName, ApiVersion,
    "API de exemplo construída sobre a APIUtils.",
    new ApplicationSetupOptions
    {
        UseAuthToken = true,
        AuthEndpointSegments = ["/api/"],
        IgnoreAuthEndpointSegments = ["/api/exemplo/publico"]
    })
{
    // These constants feed both the base constructor call above and ExemploMigrationApi's GetApi
    // and GetVersion.
    public const string ApiName = "Exemplo";
    public const string ApiVersion = "1.1.0";

    protected override void RegisterInjectedServices(IServiceCollection services)
    {
        services.AddScoped<IMigrationApi, ExemploMigrationApi>();
    }

    protected override void RegisterDatabaseContext(IServiceCollection services)
    {
    }

    protected override void AddCustomMiddleware(WebApplication app)
    {
        app.UseMiddleware<ExemploRequestLogger>();
    }

    protected override void AddCustomFilters(MvcOptions options)
    {
    }
}
