/*
 * Registers a RabbitMQ-backed IEventBus as a singleton that is built on first resolution from the
 * container's RabbitMqOptions and logger.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Common.Events;

namespace Talneren.Common.EventBusRabbitMq.Extensions
{
    public static class RabbitMqServiceCollectionExtensions
    {
        public static IServiceCollection AddRabbitMqEventBus(
            this IServiceCollection services)
        {
            // The factory runs once per container, so later option changes do not reach the bus.
            services.AddSingleton<IEventBus, EventBusRabbitMq>(sp =>
            {
                var logger = sp.GetService<Microsoft.Extensions.Logging.ILogger<EventBusRabbitMq>>();
                // Options must be registered, because GetService returns null otherwise.
                var opts = sp.GetService<IOptions<RabbitMqOptions>>().Value;
                return new EventBusRabbitMq(opts, logger);
            });

            return services;
        }
    }
}
