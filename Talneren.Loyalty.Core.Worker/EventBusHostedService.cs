using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Talneren.Common.EventHandler;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.IntegrationEvents.Brand;
using Talneren.Loyalty.Core.Application.Interfaces;

namespace Talneren.Loyalty.Core.Worker
{
    /// <summary>
    /// Creates the Core schema, then subscribes every event that a Core handler takes, by its class name less "Event".
    /// Core publishes nothing, so there is no send-to-bus loop.
    /// </summary>
    public class EventBusHostedService : BackgroundService
    {
        private readonly IEventBus _eventBus;
        private readonly IServiceProvider _services;
        private readonly IEventHandler _eventHandler;

        public EventBusHostedService(IEventBus eventBus, IServiceProvider services, IEventHandler eventHandler)
        {
            _eventBus = eventBus;
            _services = services;
            _eventHandler = eventHandler;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using (var scope = _services.CreateScope())
            {
                scope.ServiceProvider.GetRequiredService<IStorage>().ApplyMigrations();
            }

            SubscribeToEvents();
            return Task.CompletedTask;
        }

        private void SubscribeToEvents()
        {
            _eventBus.Subscribe(new SubscriptionConfig().SubscribeHandlers(typeof(BrandEventHandler).Assembly, _eventHandler));
        }
    }
}
