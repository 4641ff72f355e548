/*
 * Registers the RabbitMQ-backed IEventBus as a singleton. A factory builds it from the container's
 * RabbitMqOptions and a typed logger.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Talneren.Common.Events;
using Talneren.Common.EventBusRabbitMq;

namespace Talneren.Common.WebApi.EventBusRabbitMQ
{
    public static class RabbitMqServiceCollectionExtensions
    {
        public static IServiceCollection AddRabbitMqEventBus(this IServiceCollection services)
        {
            services.AddSingleton<IEventBus, Talneren.Common.EventBusRabbitMq.EventBusRabbitMq>(sp =>
            {
                var logger = sp.GetService<ILogger<Talneren.Common.EventBusRabbitMq.EventBusRabbitMq>>();
                // The options are read once, when the singleton is first resolved, so later
                // changes to the options do not reach this instance.
                return new Talneren.Common.EventBusRabbitMq.EventBusRabbitMq(sp.GetService<IOptions<RabbitMqOptions>>().Value, logger);
            });

            return services;
        }
    }
}
