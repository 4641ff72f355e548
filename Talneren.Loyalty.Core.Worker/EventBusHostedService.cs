using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Talneren.Common.EventHandler;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.IntegrationEvents.Brand;

namespace Talneren.Loyalty.Core.Worker
{
    /// <summary>
    /// Subscribes every event that a Core handler takes, by its class name less "Event".
    /// Core publishes nothing, so there is no send-to-bus loop.
    /// </summary>
    public class EventBusHostedService : BackgroundService
    {
        private readonly IEventBus _eventBus;
        private readonly IEventHandler _eventHandler;

        public EventBusHostedService(IEventBus eventBus, IEventHandler eventHandler)
        {
            _eventBus = eventBus;
            _eventHandler = eventHandler;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            SubscribeToEvents();
            return Task.CompletedTask;
        }

        private void SubscribeToEvents()
        {
            _eventBus.Subscribe(new SubscriptionConfig().SubscribeHandlers(typeof(BrandEventHandler).Assembly, _eventHandler));
        }
    }
}
