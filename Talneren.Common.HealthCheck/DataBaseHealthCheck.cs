/*
 * Reports database health by running a trivial select 1 through the injected Entity Framework Core
 * context. Any exception from that query turns into an Unhealthy result with the description
 * NotConnected; otherwise the result is Healthy.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.Threading;
using System.Threading.Tasks;

namespace Talneren.Common.HealthCheck
{
    public class DataBaseHealthCheck : IHealthCheck
    {
        private readonly DbContext _context;

        public DataBaseHealthCheck(DbContext context)
        {
            _context = context;
        }

        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            try
            {
                // Runs synchronously on the calling thread, and only whether it throws matters,
                // not the returned count.
                _context.Database.ExecuteSqlRaw("select 1");
                return Task.FromResult(HealthCheckResult.Healthy());
            }
            catch
            {
                return Task.FromResult(HealthCheckResult.Unhealthy("NotConnected"));
            }
        }
    }
}
