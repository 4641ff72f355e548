/*
 * Lets a module register its services in the container, then configure the app with the
 * environment and a connection string.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Talneren.Loyalty.Processing.WebApi.Modules.Interfaces
{
    public interface IModuleInitializer
    {
        void ConfigureServices(IServiceCollection serviceCollection);

        void Configure(IApplicationBuilder app, IWebHostEnvironment env, string connStr);
    }
}
