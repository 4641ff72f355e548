/*
 * Registers every IIntegrationEventHandler<T> implementation found among an assembly's exported
 * concrete classes as a scoped service. It then adds IntegrationEventHandler as the singleton
 * dispatcher, which resolves those handlers per event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.Events;

namespace Talneren.Common.EventHandler
{
    public static class ServiceCollectionExtensions
    {
        public static void AddEventHandlers(this IServiceCollection services, Assembly assembly)
        {
            IEnumerable<TypeInfo> registrations = assembly.ExportedTypes
               .Select(t => t.GetTypeInfo())
               .Where(t => t.IsClass && !t.IsAbstract);

            foreach (var registration in registrations)
            {
                foreach (var handlerInterface in registration.ImplementedInterfaces.Select(i => i.GetTypeInfo()).ToArray()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IIntegrationEventHandler<>)))
                {
                    // A class handling two event types gets one registration for each closed
                    // interface. If two classes handle the same event, GetService returns only the
                    // last one registered.
                    services.AddScoped(handlerInterface.AsType(), registration.AsType());
                }
            }

            services.AddSingleton<IEventHandler, IntegrationEventHandler>();
        }
    }
}
