/*
 * Finds by reflection every event type that an exported type of an assembly handles through
 * IIntegrationEventHandler<T>, and subscribes it to the config with the given handler's Handle.
 * Because T is known only at run time, SubscribeHandlers closes the private Subscribe<T> over each
 * event type and invokes it. Subscribe<T> then names the subscription after the type.
 */
using System.Linq;
using System.Reflection;
using Talneren.Common.Events;

namespace Talneren.Common.EventHandler
{
    public static class SubscriptionConfigExtensions
    {
        /// <summary>
        /// Subscribes every event that an IIntegrationEventHandler of the assembly takes, under its class name less "Event".
        /// </summary>
        public static SubscriptionConfig SubscribeHandlers(this SubscriptionConfig config, Assembly assembly, IEventHandler eventHandler)
        {
            var subscribe = typeof(SubscriptionConfigExtensions).GetMethod(nameof(Subscribe), BindingFlags.NonPublic | BindingFlags.Static);
            var eventTypes = assembly.ExportedTypes
                .SelectMany(t => t.GetInterfaces())
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IIntegrationEventHandler<>))
                .Select(i => i.GetGenericArguments()[0])
                .Distinct();

            foreach (var eventType in eventTypes)
                subscribe.MakeGenericMethod(eventType).Invoke(null, new object[] { config, eventHandler });

            return config;
        }

        private static void Subscribe<T>(SubscriptionConfig config, IEventHandler eventHandler) where T : IntegrationEvent
        {
            var name = typeof(T).Name;
            // Example: OrderCreatedEvent subscribes as OrderCreated; a name without the suffix
            // stays as it is.
            config.Subscribe<T>(name.EndsWith("Event") ? name[..^"Event".Length] : name, eventHandler.Handle);
        }
    }
}
