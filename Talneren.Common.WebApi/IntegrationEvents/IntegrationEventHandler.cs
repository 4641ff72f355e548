/*
 * Passes an integration event to its typed handler. For each event it opens a new DI scope,
 * resolves IIntegrationEventHandler<T> from that scope and calls Handle. InvalidOperationException
 * and SocketException propagate to the caller; any other exception is logged as an error and
 * swallowed. When no handler is registered for T, an information message is logged instead.
 */
using System;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Talneren.Common.Events;


namespace Talneren.Common.WebApi.IntegrationEvents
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
            // This class is registered as a singleton, so a fresh scope per event is what gives
            // scoped handlers and their dependencies a lifetime of one event.
            using (var scope = _serviceProvider.CreateScope())
            {
                // T is the compile-time type at the call site, so an event passed as its base type
                // does not find a handler registered for the derived type.
                var handler = scope.ServiceProvider.GetService<IIntegrationEventHandler<T>>();

                if (handler != null)
                {
                    try
                    {
                        handler.Handle(@event);
                    }
                    catch (InvalidOperationException)
                    {
                        throw;
                    }
                    catch (SocketException)
                    {
                        throw;
                    }
                    catch (Exception exception)
                    {
                        _logger.LogError(exception.ToString());
                    }

                    return;
                }

                _logger.LogInformation("Not found handler for event {0}", @event);
            }
        }
    }
}
