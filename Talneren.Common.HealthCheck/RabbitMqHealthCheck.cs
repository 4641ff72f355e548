/*
 * Reports message-bus health from the injected event bus's IsConnected flag alone, without sending
 * anything: Healthy when connected, otherwise Unhealthy with the description NotConnected.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Talneren.Common.Events;
using System.Threading;
using System.Threading.Tasks;

namespace Talneren.Common.HealthCheck
{
    public class RabbitMqHealthCheck : IHealthCheck
    {
        private readonly IEventBus _eventBus;

        public RabbitMqHealthCheck(IEventBus eventBus)
        {
            _eventBus = eventBus;
        }

        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {

            // Reads the flag at call time, so each probe reflects the bus's current connection
            // state.
            if (_eventBus.IsConnected)
            {
                return Task.FromResult(HealthCheckResult.Healthy());
            }

            return Task.FromResult(HealthCheckResult.Unhealthy("NotConnected"));
        }
    }

}
