/*
 * Answers one fixed path with status 200 and the body "UP" without calling later middleware. Every
 * other request goes on down the pipeline.
 */
using Microsoft.AspNetCore.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Talneren.Common.WebApi.Middleware
{
    public class HealthCheckMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly string _path;

        public HealthCheckMiddleware(RequestDelegate next, string path)
        {
            _next = next;
            _path = path;
        }

        public async Task Invoke(HttpContext context)
        {
            // The match is exact and case-sensitive on the raw path, so "/health/" does not match
            // "/health".
            if (context.Request.Path.Value == _path)
            {
                context.Response.StatusCode = 200;
                await context.Response.WriteAsync("UP", CancellationToken.None);
                return;
            }

            await _next(context);
        }
    }
}
