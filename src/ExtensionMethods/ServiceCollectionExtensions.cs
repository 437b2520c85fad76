using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.ExtensionMethods
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Type.GetType finds a name that is not assembly-qualified only in the calling assembly or
        /// the core library. Types elsewhere need "Namespace.Type, Assembly".
        /// </summary>
        public static void AddScopedByType(this IServiceCollection services, string interfaceName, string className)
        {
            // Converte a string do interfaceName em um tipo (Type)
            var interfaceType = Type.GetType(interfaceName);

            // Converte a string do className em um tipo (Type)
            var classType = Type.GetType(className);

            // Verifica se o tipo foi resolvido corretamente
            if (interfaceType == null)
            {
                // Both names are resolved before checking, but a missing interface is reported
                // first.
                throw new ArgumentException($"Interface type '{interfaceName}' was not found.");
            }

            if (classType == null)
            {
                throw new ArgumentException($"Class type '{className}' was not found.");
            }

            // Verifica se o tipo é uma implementação da interface
            if (!interfaceType.IsAssignableFrom(classType))
            {
                throw new ArgumentException($"Class type '{className}' does not implement interface '{interfaceName}'.");
            }

            // Registra o tipo como serviço scoped
            services.AddScoped(interfaceType, classType);
        }
    
        public static void AddDbContextByType(this IServiceCollection services, string dbContextClassName, Action<DbContextOptionsBuilder> optionsAction)
        {
            // Converte a string do dbContextClassName em um tipo (Type)
            var dbContextType = Type.GetType(dbContextClassName);
            if (dbContextType == null)
            {
                throw new ArgumentException($"DbContext type '{dbContextClassName}' was not found.");
            }

            // Verifica se o tipo é uma implementação de DbContext
            if (!typeof(DbContext).IsAssignableFrom(dbContextType))
            {
                throw new ArgumentException($"Type '{dbContextClassName}' is not a valid DbContext.");
            }

            // AddDbContext has several overloads, so the name alone would be ambiguous. One
            // generic parameter plus these four parameter types select the overload that takes
            // both lifetimes.
            var methodAddDbContext = typeof(EntityFrameworkServiceCollectionExtensions).GetMethod("AddDbContext", 1, new[] { typeof(IServiceCollection), typeof(Action<DbContextOptionsBuilder>), typeof(ServiceLifetime), typeof(ServiceLifetime) })
                ?? throw new InvalidOperationException("AddDbContext method not found.");

            // Método genérico AddDbContext através do nome do tipo
            var genericMethod = methodAddDbContext.MakeGenericMethod(dbContextType);

            // Invoca o método genérico - execução do método AddDbContext
            // null = método estático (método de extensão); services e optionsAction = parâmetros do método AddDbContext
            genericMethod.Invoke(null, [services, optionsAction, ServiceLifetime.Scoped, ServiceLifetime.Scoped]);
        }
    }
}
