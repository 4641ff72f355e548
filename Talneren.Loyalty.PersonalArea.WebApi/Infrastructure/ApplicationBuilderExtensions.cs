/*
 * Applies storage migrations at startup by resolving IStorage from a temporary service scope, then
 * returns the builder so calls can be chained.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common;
using Talneren.Loyalty.PersonalArea.Application;

namespace Talneren.Loyalty.PersonalArea.WebApi.Infrastructure
{
    public static class ApplicationBuilderExtensions
    {
        public static IApplicationBuilder InitStorage(this IApplicationBuilder app)
        {
            using (var scope = app.ApplicationServices.CreateScope())
            {
                var services = scope.ServiceProvider;
                // GetService returns null when IStorage is unregistered, so startup would then
                // fail at ApplyMigrations.
                using (var storage = services.GetService<IStorage>())
                {
                    storage.ApplyMigrations();
                }
            }

            return app;
        }
    }
}
