/*
 * Background service that, when the host starts, subscribes the single injected IEventHandler to
 * the event bus. The subscription covers the handlers found in the assembly that holds IStorage.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Talneren.Common.EventHandler;
using Talneren.Common.Events;
using Talneren.Sms.Application;

namespace Talneren.Sms.WebApi.Infrastructure
{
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
            // ExecuteAsync returns a completed task at once. From then on, delivery depends on the
            // bus subscription, and stoppingToken is never observed.
            _eventBus.Subscribe(new SubscriptionConfig().SubscribeHandlers(typeof(IStorage).Assembly, _eventHandler));
            return Task.CompletedTask;
        }
    }
}
