/*
 * Registers the CQRS plumbing in the DI container. It scans an assembly's exported concrete
 * classes and maps each closed IQueryHandler<,> and ICommandHandler<,> interface they implement to
 * that class as a scoped service. It then registers the ServiceFactory delegate and both
 * dispatchers, which look handlers up by those same closed interface types.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.CQRS;

namespace Talneren.Common.WebApi.CQRS
{
    public static class CqrsServiceCollectionExtensions
    {
        public static void AddCQRS(this IServiceCollection services, Assembly assembly)
        {
            foreach (var handler in assembly.ExportedTypes.Select(t => t.GetTypeInfo())
                .Where(t => t.IsClass && t.IsAbstract == false))
            {
                var interfaces = handler.ImplementedInterfaces.Select(i => i.GetTypeInfo()).ToArray();

                foreach (var @interface in interfaces.Where(i => i.IsGenericType
                                                                 && i.GetGenericTypeDefinition() ==
                                                                 typeof(IQueryHandler<,>)))
                {
                    // A class that implements several closed handler interfaces gets one
                    // registration per interface, all pointing at the same implementation type.
                    services.AddScoped(@interface.AsType(), handler.AsType());
                }

                foreach (var @interface in interfaces.Where(i => i.IsGenericType
                                                                 && i.GetGenericTypeDefinition() ==
                                                                 typeof(ICommandHandler<,>)))
                {
                    services.AddScoped(@interface.AsType(), handler.AsType());
                }
            }

            // The delegate wraps the scoped provider's GetService, so the dispatchers resolve
            // handlers from the current request scope.
            services.AddScoped(sp => new ServiceFactory(sp.GetService));
            services.AddScoped<ICommandDispatcher, CommandDispatcher>();
            services.AddScoped<IQueryDispatcher, QueryDispatcher>();
        }
    }
}
