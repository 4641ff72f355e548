/*
 * Runs for the host's lifetime. It registers the application's handlers with the bus once, then
 * loops until shutdown. On each pass in which the bus is connected, it drains the EventLog outbox
 * through a fresh IStorage scope. An error in a pass is logged, and the loop carries on after a
 * random pause.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Talneren.Common.EventHandler;
using Talneren.Common.Events;
using Talneren.Loyalty.PersonalArea.Application;

namespace Talneren.Loyalty.PersonalArea.WebApi.Infrastructure
{
    /// <summary>
    /// Subscribes every event the application handles (name = class name less "Event") and publishes the outbox.
    /// </summary>
    public class EventBusHostedService : BackgroundService
    {
        private readonly IEventBus _eventBus;
        private readonly IServiceProvider _services;
        private readonly IEventHandler _eventHandler;
        private readonly ILogger<EventBusHostedService> _logger;
        /// <summary>
        /// Used only by the loop, which runs one pass at a time.
        /// </summary>
        private readonly Random _random = new();

        public EventBusHostedService(IEventBus eventBus, IServiceProvider services, IEventHandler eventHandler, ILogger<EventBusHostedService> logger)
        {
            _eventBus = eventBus;
            _services = services;
            _eventHandler = eventHandler;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            SubscribeToEvents();
            await CreateSendToEventBusTask(stoppingToken);
        }

        private async Task CreateSendToEventBusTask(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    if (_eventBus.IsConnected)
                    {
                        // A new scope per pass gives a new IStorage each time, so tracked state
                        // does not carry over between passes.
                        using var scope = _services.CreateScope();
                        var storage = scope.ServiceProvider.GetService<IStorage>();
                        foreach (var evt in storage.GetEvents())
                        {
                            // Each row is deleted right after it is published. If Publish throws,
                            // that row and the rows after it stay for the next pass. If the delete
                            // fails after a successful publish, the same event is sent again on
                            // the next pass.
                            _eventBus.Publish(evt.Type, evt.Body);
                            storage.DeleteEvent(evt.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SendToEventBusJob error");
                }

                // Waits 1000 to 2499 ms, because Next's upper bound is exclusive. On shutdown the
                // delay throws OperationCanceledException outside the try, which ends
                // ExecuteAsync.
                await Task.Delay(_random.Next(1000, 2500), stoppingToken);
            }
        }

        private void SubscribeToEvents()
        {
            _eventBus.Subscribe(new SubscriptionConfig().SubscribeHandlers(typeof(IStorage).Assembly, _eventHandler));
        }
    }
}
