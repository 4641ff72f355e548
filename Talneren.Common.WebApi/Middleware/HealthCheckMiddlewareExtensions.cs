/*
 * Adds the health-check middleware at this point in the pipeline. Middleware added before it still
 * runs for the health path; middleware added after it does not.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;

namespace Talneren.Common.WebApi.Middleware
{
    public static class HealthCheckMiddlewareExtensions
    {
        public static IApplicationBuilder UseHealthCheck(this IApplicationBuilder builder, string path)
        {
            return builder.UseMiddleware<HealthCheckMiddleware>(path);
        }
    }
}
