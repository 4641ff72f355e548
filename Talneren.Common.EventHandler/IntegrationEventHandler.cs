/*
 * Sends an integration event to the IIntegrationEventHandler<T> registered for its type, resolving
 * it inside a new DI scope so scoped services last for one event only. If no handler is found, the
 * event is only logged. InvalidOperationException and SocketException reach the caller; any other
 * exception from the handler is logged and swallowed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Talneren.Common.Events;
using System;

namespace Talneren.Common.EventHandler
{
    public class IntegrationEventHandler : IEventHandler
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<IntegrationEventHandler> _logger;

        public IntegrationEventHandler(IServiceProvider serviceProvider, ILogger<IntegrationEventHandler> logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public void Handle<T>(T @event) where T : IntegrationEvent
        {
            // Disposing the scope after the handler returns or throws releases the scoped services
            // it resolved.
            using (var scoped = _serviceProvider.CreateScope())
            {
                var handler = scoped.ServiceProvider.GetService<IIntegrationEventHandler<T>>();

                if (handler != null)
                {
                    try
                    {
                        handler.Handle(@event);
                    }
                    catch (InvalidOperationException)
                    {
                        // A bare throw keeps the original stack trace for the caller.
                        throw;
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The caller sees a normal return here, as if the event had been handled.
                        _logger.LogError(ex.ToString());
                    }
                }
                else
                {
                    _logger.LogInformation("Not found handler for event {0}", @event);
                }
            }
        }
    }
}
