/*
 * Registers the RabbitMQ and database checks under default names and mounts the health endpoint,
 * by default at /health, with a writer that emits the JSON report.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.Extensions.DependencyInjection;

namespace Talneren.Common.HealthCheck
{
    public static class HealthCheckExtensions
    {
        public static IHealthChecksBuilder AddRabbitMqHealthCheck(this IHealthChecksBuilder builder, string name = "Rabbit")
        {
            return builder.AddCheck<RabbitMqHealthCheck>(name);
        }

        public static IHealthChecksBuilder AddDataBaseHealthCheck(this IHealthChecksBuilder builder, string name = "DataBase")
        {
            return builder.AddCheck<DataBaseHealthCheck>(name);
        }


        /// <summary>
        /// The two-argument call below matches the framework overload that takes options, not this
        /// method, so it does not recurse.
        /// </summary>
        public static void UseHealthChecks(this IApplicationBuilder app, string path = "/health")
        {
            app.UseHealthChecks(path: path, new HealthCheckOptions() { ResponseWriter = HealthCheckResponse.ResponseWriter });
        }

    }
}
