/*
 * Runs the storage's pending migrations by resolving IStorage from a short-lived service scope and
 * disposing it afterwards, then returns the builder so startup calls can be chained.
 */
using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors;
using Microsoft.Extensions.DependencyInjection;

using Talneren.Common;
using Talneren.Loyalty.Processing.Application;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public static class LoyaltyApplicationBuilderExtensions
    {
        public static IApplicationBuilder InitLoyaltyStorage(this IApplicationBuilder app)
        {
            // A scope is created because the root provider has no request scope from which scoped
            // services can be resolved.
            using (var serviceScope = app.ApplicationServices.CreateScope())
            {
                var services = serviceScope.ServiceProvider;

                using(var loyaltyStorage = services.GetService<IStorage>())
                {
                    loyaltyStorage.ApplyMigrations();
                }
        }

            return app;
        }
    }
}
