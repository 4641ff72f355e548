/*
 * Scans an assembly's exported concrete classes and registers each one as a scoped service under
 * every closed IIntegrationEventHandler<> it implements. It then registers the dispatcher as a
 * singleton IEventHandler.
 */
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.Events;
using System.Linq;
using System.Reflection;

namespace Talneren.Common.WebApi.IntegrationEvents
{
    public static class ServiceCollectionExtensions
    {
        public static void AddEventHandlers(this IServiceCollection services, Assembly assembly)
        {
            foreach (var handler in assembly.ExportedTypes.Select(t => t.GetTypeInfo())
                .Where(t => t.IsClass == true && t.IsAbstract == false))
            {
                foreach (var item in handler.ImplementedInterfaces.Select(i => i.GetTypeInfo())
                    .ToArray().Where(i => i.IsGenericType
                    && i.GetGenericTypeDefinition() == typeof(IIntegrationEventHandler<>)))
                {
                    services.AddScoped(item.AsType(), handler.AsType());
                }
            }

            // The singleton dispatcher reaches these scoped handlers only through the scope it
            // creates for each event.
            services.AddSingleton<IEventHandler, IntegrationEventHandler>();
        }
    }
}
