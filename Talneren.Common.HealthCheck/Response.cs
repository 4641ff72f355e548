/*
 * Serializes a health report into indented camel-case JSON holding the overall status and a
 * dictionary of only the checks that were not Healthy, keyed by check name. The framework calls
 * ResponseWriter once per request to the health endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Talneren.Common.HealthCheck
{
    public static class HealthCheckResponse
    {

        /// <summary>
        /// Shared by every call; IgnoreNullValues drops the exception field when a check failed
        /// without throwing.
        /// </summary>
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            IgnoreNullValues = true,
            WriteIndented = true
        };
        public static Task ResponseWriter(HttpContext context, HealthReport report)
        {
            var result = JsonSerializer.Serialize(
                new HealthCheckResponseInfo
                {
                    Status = report.Status.ToString(),
                    Errors = report.Entries.Where(x => x.Value.Status != HealthStatus.Healthy)
                        .ToDictionary(x => x.Key,
                            x => new HealthCheckError()
                            {
                                Status = Enum.GetName(typeof(HealthStatus), x.Value.Status),
                                Description = x.Value.Description,
                                Exception = x.Value.Exception?.Message,
                            })
                }, Options);

            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(result);
        }

    }


    public class HealthCheckResponseInfo
    {
        public string Status { set; get; }
        public Dictionary<string, HealthCheckError> Errors { set; get; }
    }
}
