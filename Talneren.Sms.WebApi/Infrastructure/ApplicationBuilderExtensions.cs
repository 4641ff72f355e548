/*
 * Resolves the storage service in a temporary scope at startup, applies its migrations, then
 * returns the same builder so calls can chain.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common;
using Talneren.Sms.Application;

namespace Talneren.Sms.WebApi.Infrastructure {
    public static class ApplicationBuilderExtensions {
        public static IApplicationBuilder InitSmsStorage(this IApplicationBuilder app) {
            // The scope, and the storage disposed with it, ends when this method returns.
            using var scope = app.ApplicationServices.CreateScope();
            var services = scope.ServiceProvider;

            using var Storage = services.GetService<IStorage>();
            Storage.ApplyMigrations();
            return app;
        }
    }
}
