/*
 * Builds the ASP.NET Core web application that concrete API projects derive from.
 * ConfigureAndBuildApplication runs a fixed sequence: it checks the API name, creates the builder,
 * hooks up the Windows event log and an early logger, loads appsettings.json, registers MVC with
 * JSON options and filters, shared services, tenant-aware database contexts and OpenAPI
 * generation, then builds the app and attaches middleware and endpoints. Subclasses add their own
 * services, contexts, middleware and filters through four abstract hooks. Each database context
 * picks SQL Server or Oracle from the tenant service's connection string and DBMS.
 */
using System.Diagnostics;
using System.Security;
using System.Text;
using APIUtils.Database.Common;
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Repository;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Repository.SqlServerOracle;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Docgen;
using APIUtils.Email;
using APIUtils.Exceptions;
using APIUtils.Filters;
using APIUtils.JSONConverters;
using APIUtils.Middleware;
using APIUtils.Migrations;
using APIUtils.Settings;
using APIUtils.Tenants;
using APIUtils.Tenants.Interface;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.OpenApi.Models;
using Oracle.EntityFrameworkCore;
using Scalar.AspNetCore;

namespace APIUtils.Setup;

/// <summary>
/// The primary-constructor values are copied into the readonly fields at the end of the class; a
/// null setupOptions becomes a default ApplicationSetupOptions.
/// </summary>
public abstract class ApplicationSetupBase(
    string[] args,
    string apiName,
    string apiVersion,
    string apiDescription,
    ApplicationSetupOptions? setupOptions = null)
{
    private const string AppSettingsFilename = "appsettings.json";

    public WebApplication ConfigureAndBuildApplication()
    {
        try
        {
            // Checked first because the name is later used as the event log source, the OpenAPI
            // title and the production server prefix.
            if (string.IsNullOrWhiteSpace(ApiName)) throw new InvalidOperationException(Resource.ApiNameIsRequired);

            var builder = WebApplication.CreateBuilder(Args);
            SetupWindowsEventLogger(builder.Logging);
            // This provider is built from the services registered so far, only to get a logger
            // before the app exists. It is disposed when the method exits, and its logger is
            // replaced by one from the built application.
            using var serviceProvider = builder.Services.BuildServiceProvider();
            logger = serviceProvider.GetRequiredService<ILogger<ApplicationSetupBase>>();
            LogInfo(Resource.ApplicationIsStarting);

            builder.Logging.AddConsole();
            // A missing or invalid appsettings.json throws here; the catch below logs and rethrows
            // it.
            AppSettings.Root = LoadAppSettings(builder.Environment);
            var mvcBuilder = builder.Services.AddControllers(AddFilters).AddJsonOptions(ConfigureJsonOptions);
            if (SetupOptions.EnableXmlFormatters) mvcBuilder.AddXmlSerializerFormatters();
            builder.Services.AddEndpointsApiExplorer();
            // Each registration method calls its subclass hook last. With Microsoft dependency
            // injection the last registration for a type wins when a single instance is resolved,
            // so subclasses can replace common services.
            RegisterCommonInjectedServices(builder.Services);
            RegisterCommonDatabaseContexts(builder.Services);
            SetupDocumentationGenerator(builder.Services);
            var application = BuildWebApplication(builder);
            logger = application.Services.GetRequiredService<ILogger<ApplicationSetupBase>>();

            LogInfo(Resource.ApplicationStartedSuccessfully);
            return application;
        }
        catch (Exception ex)
        {
            // Rethrowing with throw keeps the original stack. If the failure happens before a
            // logger exists, logger is null and nothing is logged.
            LogCritical(ex);
            throw;
        }
    }


    /// <summary>
    /// Runs each time a context's options are built. Because the options are scoped, this happens
    /// once per scope, using the tenant chosen for that scope.
    /// </summary>
    protected void DefineConnectionString(IServiceProvider serviceProvider, DbContextOptionsBuilder options)
    {
        var tenantService = serviceProvider.GetRequiredService<ITenantsService>();
        var connectionString = tenantService.GetConnectionString();
        // Fails fast when the tenant service has no connection string yet, rather than opening a
        // context without a database.
        if (string.IsNullOrWhiteSpace(connectionString))
            throw new InvalidOperationException("O tenant ainda não foi definido para esta requisição.");

        switch (tenantService.GetDbms(false))
        {
            case DatabaseType.SqlServer:
                options.UseSqlServer(connectionString);
                break;
            case DatabaseType.Oracle:
                options.UseOracle(connectionString);
                break;
            default:
                break;
        }
    }

    private void RegisterCommonDatabaseContexts(IServiceCollection services)
    {
        // Scoped contexts and scoped options make each request's context use that request's tenant
        // connection, not one fixed at startup.
        services.AddDbContext<SmartDbContext>(DefineConnectionString, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        services.AddDbContext<AuthenticationDbContext>(DefineConnectionString, ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        RegisterDatabaseContext(services);
    }

    private void RegisterCommonInjectedServices(IServiceCollection services)
    {
        services.AddScoped<ITenantsService, TenantsService>();
        services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        services.AddScoped<IIniService, IniService>();
        services.AddScoped<ILoggerRepository, LoggerRepository>();
        services.AddScoped<IEmailService, EmailService>();
        // Registered once for the whole process so that code-page encodings become available
        // through Encoding.GetEncoding.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        // Each following group registers a general repository together with an ODBC variant and a
        // SQL Server/Oracle variant for the same entity.
        services.AddScoped<TransactionContextOdbc>();
        services.AddSingleton<MaxDbJdbcConnectionFactory>();
        services.AddScoped<IApsRepository, ApsRepository>();
        services.AddScoped<IApsOdbcRepository, ApsOdbcRepository>();
        services.AddScoped<IApsSqlServerOracleRepository, ApsSqlServerOracleRepository>();

        services.AddScoped<IApaRepository, ApaRepository>();
        services.AddScoped<IApaOdbcRepository, ApaOdbcRepository>();
        services.AddScoped<IApaSqlServerOracleRepository, ApaSqlServerOracleRepository>();

        services.AddScoped<ICfgRepository, CfgRepository>();
        services.AddScoped<ICfgOdbcRepository, CfgOdbcRepository>();
        services.AddScoped<ICfgSqlServerOracleRepository, CfgSqlServerOracleRepository>();

        services.AddScoped<ICntRepository, CntRepository>();
        services.AddScoped<ICntOdbcRepository, CntOdbcRepository>();
        services.AddScoped<ICntSqlServerOracleRepository, CntSqlServerOracleRepository>();

        services.AddScoped<IIniRepository, IniRepository>();
        services.AddScoped<IIniOdbcRepository, IniOdbcRepository>();
        services.AddScoped<IIniSqlServerOracleRepository, IniSqlServerOracleRepository>();

        services.AddScoped<ILoginRepository, LoginRepository>();
        services.AddScoped<ILoginOdbcRepository, LoginOdbcRepository>();
        services.AddScoped<ILoginSqlServerOracleRepository, LoginSqlServerOracleRepository>();

        services.AddScoped<ILwlRepository, LwlRepository>();
        services.AddScoped<ILwlOdbcRepository, LwlOdbcRepository>();
        services.AddScoped<ILwlSqlServerOracleRepository, LwlSqlServerOracleRepository>();

        services.AddScoped<INwaRepository, NwaRepository>();
        services.AddScoped<INwaOdbcRepository, NwaOdbcRepository>();
        services.AddScoped<INwaSqlServerOracleRepository, NwaSqlServerOracleRepository>();

        // The host starts this hosted service when the application runs, not during this
        // registration.
        services.AddHostedService<MigrationApi>();
        RegisterInjectedServices(services);
    }

    //só é usado no documentation generator
    private bool IsProduction { get; set; }
    private bool IsStaging { get; set; }
    private bool IsDevelopment { get; set; }


    /// <summary>
    /// The service and context hooks run during registration, after the common ones. The filter
    /// hook runs when MVC options are configured. The middleware hook runs after the built-in
    /// middleware but before static files and controllers.
    /// </summary>
    protected abstract void RegisterInjectedServices(IServiceCollection services);
    protected abstract void RegisterDatabaseContext(IServiceCollection services);
    protected abstract void AddCustomMiddleware(WebApplication app);
    protected abstract void AddCustomFilters(MvcOptions options);

    protected void LogInfo(string info)
    {
        // The message is passed as a template argument, so braces inside it are not read as
        // placeholders.
        logger?.LogInformation("{Message}", info);
    }

    protected void LogCritical(Exception ex)
    {
        logger?.LogCritical(ex, "{UnexpectedError}: {Message}", Resource.CriticalInitializationError, ex.Message);
    }

    private void SetupWindowsEventLogger(ILoggingBuilder builder)
    {
        if (!OperatingSystem.IsWindows())
            return;

        try
        {
            // Creating an event source usually needs administrator rights. A SecurityException is
            // swallowed so startup continues, and the event log provider is still added.
            if (!EventLog.SourceExists(ApiName)) EventLog.CreateEventSource(new EventSourceCreationData(ApiName, "Application"));
        }
        catch (SecurityException)
        {
        }

        builder.AddEventLog(settings => { settings.SourceName = ApiName; });
    }

    private static IConfigurationRoot LoadAppSettings(IWebHostEnvironment environment)
    {
        // Built separately from builder.Configuration, so only appsettings.json is read here, with
        // no environment-specific files or variables. The file is required and is reloaded when it
        // changes.
        return new ConfigurationBuilder()
            .SetBasePath(environment.ContentRootPath)
            .AddJsonFile(AppSettingsFilename, false, true)
            .Build();
    }

    private static void ConfigureJsonOptions(JsonOptions options)
    {
        // These options accept trailing commas, property names in any letter case, and numbers
        // sent as strings (for example "12" for an int property). Null properties are left out of
        // responses.
        options.AllowInputFormatterExceptionMessages = true;
        var serializerOptions = options.JsonSerializerOptions;
        serializerOptions.AllowTrailingCommas = true;
        serializerOptions.PropertyNameCaseInsensitive = true;
        serializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
        serializerOptions.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString;
        options.JsonSerializerOptions.Converters.Add(new FlexibleStringConverter());
    }

    private void SetupDocumentationGenerator(IServiceCollection services)
    {
        services.AddOpenApi(options =>
        {
            options.AddDocumentTransformer((document, context, cancellationToken) =>
            {
                document.Info = new OpenApiInfo { Title = ApiName, Version = ApiVersion, Description = ApiDescription };
                // The environment flags are set in BuildWebApplication after this transformer is
                // registered. Because the transformer runs only when a document is generated, it
                // sees the real environment.
                if (IsDevelopment || IsStaging)
                {
                    // With two or more server entries the first is dropped; with fewer, the list
                    // is unchanged.
                    if (document.Servers.Count >= 2) document.Servers.RemoveAt(0);
                }
                else if (IsProduction)
                {
                    // A relative server prefixed with the API name, such as "/orders" for ApiName
                    // "orders", goes into the production document.
                    var server = new OpenApiServer { Url = $"/{ApiName}" };
                    document.Servers.Add(server);
                }

                var docsPath = "docs/";
                var transformer = new OpenApiDocumentTransformer(docsPath);
                transformer.ApplyMarkdown(document);
                return Task.CompletedTask;
            });
        });
    }

    private void SetupDocumentationOptions(ScalarOptions options)
    {
        options.WithTitle(ApiName).WithDefaultHttpClient(ScalarTarget.Java, ScalarClient.AsyncHttp)
            .WithModels(true).WithSidebar(true).WithDarkMode(true)
            .WithTheme(ScalarTheme.BluePlanet);

        if (IsDevelopment || IsStaging)
        {
            // This matches the route MapOpenApi serves for the "v1" document name.
            options.WithOpenApiRoutePattern("/openapi/v1.json");
            options.AddServer("https://localhost:5001");
            return;
        }

        if (IsProduction) options.WithOpenApiRoutePattern("/openapi/v1.json");
    }

    private void AddMiddleware(WebApplication app)
    {
        // Registration order is execution order. TenantMiddleware wraps everything else, so
        // exceptions it throws itself fall outside ExceptionHandlingMiddleware, while the token
        // checks and custom middleware run inside both.
        app.UseMiddleware<TenantMiddleware>();
        app.UseMiddleware<ExceptionHandlingMiddleware>();

        if (SetupOptions.UseAuthToken)
        {
            // These are static properties, so the segment lists apply to the whole process and
            // must be set before requests arrive.
            XAuthTokenCheckMiddleware.PathSegmentsToCheck = SetupOptions.AuthEndpointSegments;
            XAuthTokenCheckMiddleware.PathSegmentsToIgnore = SetupOptions.IgnoreAuthEndpointSegments;
            app.UseMiddleware<XAuthTokenCheckMiddleware>();

            XAuthTokenValidationMiddleware.PathSegmentsToCheck = SetupOptions.AuthEndpointSegments;
            XAuthTokenValidationMiddleware.PathSegmentsToIgnore = SetupOptions.IgnoreAuthEndpointSegments;
            app.UseMiddleware<XAuthTokenValidationMiddleware>();
        }

        // Permite middlewares customizados depois
        AddCustomMiddleware(app);
    }

    private void AddFilters(MvcOptions options)
    {
        // Added before the subclass filters, so among filters with the same order it runs first.
        options.Filters.Add<GlobalExceptionFilter>();

        // Permite filtros customizados depois
        AddCustomFilters(options);
    }


    private WebApplication BuildWebApplication(WebApplicationBuilder builder)
    {
        var app = builder.Build();

        // These flags must be set before AddMiddleware and before any OpenAPI document is
        // generated, because both read them.
        IsProduction = app.Environment.IsProduction();
        IsStaging = app.Environment.IsStaging();
        IsDevelopment = app.Environment.IsDevelopment();
        AddMiddleware(app);

        // The OpenAPI endpoint and the Scalar reference UI are mapped only in Development.
        if (IsDevelopment)
        {
            app.MapOpenApi("/openapi/{documentName}.json");
            app.MapScalarApiReference(SetupDocumentationOptions);

            // Listening URLs are known only after the server starts, so they are printed from the
            // ApplicationStarted callback.
            app.Lifetime.ApplicationStarted.Register(() =>
            {
                foreach (var url in app.Urls) Console.WriteLine($"API rodando em: {url}");
            });
        }

        // UseDefaultFiles must come before UseStaticFiles: it rewrites a folder request such as
        // "/" to its default file, which UseStaticFiles then serves.
        app.UseDefaultFiles();
        app.UseStaticFiles();
        app.MapControllers();
        return app;
    }

    #region Fields

    private readonly string ApiDescription = apiDescription;

    private readonly string ApiName = apiName;
    private readonly string ApiVersion = apiVersion;
    private readonly string[] Args = args;

    private readonly ApplicationSetupOptions SetupOptions = setupOptions ?? new ApplicationSetupOptions();

    /// <summary>
    /// Null until the first logger is obtained; LogInfo and LogCritical silently do nothing while
    /// it is null.
    /// </summary>
    private ILogger? logger;

    #endregion
}
