/*
 * Sends each integration event to the handler registered for its type in dependency injection.
 * Every event gets its own service scope. The scope's IWorkspaceProvider is pointed at the event's
 * workspace, and then an IIntegrationEventHandler<T> from that same scope handles the event. An
 * event with no registered handler is logged and dropped.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Workspaces.Domain.Interfaces;
using System;
using System.Net.Sockets;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public class IntegrationEventHandler : IEventHandler
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<IntegrationEventHandler> _logger;

        public IntegrationEventHandler(
            IServiceProvider serviceProvider,
            ILogger<IntegrationEventHandler> logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public void Handle<T>(T @event)
            where T : IntegrationEvent
        {
            // The workspace provider and the handler both come from this one scope, so a scoped
            // provider carries the workspace id into the handler's dependencies. Everything
            // resolved here is disposed when the method returns.
            using var scope = _serviceProvider.CreateScope();

            // WorkspaceAddedEvent skips the workspace setup. Every other event sets the provider
            // from its own WorkspaceId before the handler is resolved.
            if (@event is not WorkspaceAddedEvent)
            {
                SetWorkspace(scope, @event.WorkspaceId);
            }

            var service = scope.ServiceProvider.GetService<IIntegrationEventHandler<T>>();
            if (service is null)
            {
                _logger.LogInformation($"Not found handler for event {{0}}", @event);
                return;
            }

            // InvalidOperationException and SocketException are rethrown to the caller. Any other
            // exception is logged as text and swallowed, so the caller sees a normal return.
            try
            {
                service.Handle(@event);
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            catch (SocketException)
            {
                throw;
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
            }
        }

        private static void SetWorkspace(IServiceScope scope, Guid workspaceId)
        {
            var provider = scope.ServiceProvider.GetService<IWorkspaceProvider>();
            provider.SetWorkspaceId(workspaceId);
        }
    }
}
