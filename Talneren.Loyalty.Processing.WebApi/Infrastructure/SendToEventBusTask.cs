/*
 * Runs the polling loop for one group of workspaces. Until cancellation, if the bus is connected,
 * it reads each registered workspace's pending events, publishes each one and then deletes it from
 * that workspace's log. Add and Remove can run on other threads while the loop enumerates. Errors
 * are logged, and the loop sleeps a random interval before the next pass.
 */
using Microsoft.Extensions.Logging;
using Talneren.Common;
using Talneren.Common.Events;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public class SendToEventBusTask
    {
        private readonly Random _random = new();
        private readonly ILogger<EventBusHostedService> _logger;
        private readonly IEventBus _eventBus;
        /// <summary>
        /// Keyed by workspace id. ConcurrentDictionary enumeration does not throw when entries are
        /// added or removed during the loop.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IEventLog> _storages;

        public SendToEventBusTask(
            IEventBus eventBus,
            ILogger<EventBusHostedService> logger)
        {
            _eventBus = eventBus;
            _logger = logger;
            _storages = new ConcurrentDictionary<Guid, IEventLog>();
        }

        public void Add(IEventLog eventLog, Guid workspaceId)
        {
            // TryAdd keeps the existing entry when the id is already present.
            _storages.TryAdd(workspaceId, eventLog);
        }

        public void Remove(Guid workspaceId)
        {
            _storages.TryRemove(workspaceId, out _);
        }

        public async Task CreateSendToEventBusTaskAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    if (_eventBus.IsConnected)
                    {
                        foreach (var storage in _storages)
                        {
                            // An event is deleted only after Publish returns. If Publish throws,
                            // that event stays in the log and the rest of this pass is skipped, so
                            // the next pass retries from it.
                            var events = storage.Value.GetEvents();
                            if (events.Count > 0)
                            {
                                foreach (var @event in events)
                                {
                                    _eventBus.Publish(@event.Type, @event.Body);
                                    storage.Value.DeleteEvent(@event.Id);
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SendToEventBusJob error");
                }

                // Next's upper bound is exclusive, so the wait is 1000 to 2499 ms. Task.Delay
                // throws when the token is cancelled, which ends the loop.
                var delay = _random.Next(1000, 2500);

                await Task.Delay(delay, stoppingToken);
            }
        }
    }
}
