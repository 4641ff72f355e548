/*
 * Adds the body-signature middleware to the pipeline and passes the token to its constructor; an
 * empty token makes it pass every request through.
 */
using Microsoft.AspNetCore.Builder;

namespace Talneren.Common.WebApi.Middleware
{
    public static class FrontolAuthenticationMiddlewareExtensions
    {
        public static IApplicationBuilder UseFrontolAuthentication(this IApplicationBuilder builder, string frontolAuthToken)
        {
            return builder.UseMiddleware<FrontolAuthenticationMiddleware>(frontolAuthToken);
        }
    }
}
