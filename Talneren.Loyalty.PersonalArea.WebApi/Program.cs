/*
 * Builds and runs the personal-area web host. It registers storage, the event bus, modules and
 * MVC, the CQRS and event handlers found in the assembly that holds IStorage, the bonus and
 * subscription services, Swagger, health checks and the event bus hosted service. After Build it
 * initialises storage, adds the Swagger, health-check and MVC middleware, and then blocks in Run.
 * The module list reaches MVC through GlobalConfiguration.Modules, which is read right after
 * AddModules.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.EventHandler;
using Talneren.Common.HealthCheck;
using Talneren.Common.WebApi.CQRS;
using Talneren.Loyalty.PersonalArea.Application;
using Talneren.Loyalty.PersonalArea.Application.Services.BonusBalance;
using Talneren.Loyalty.PersonalArea.Application.Services.CreateSubscriptions;
using Talneren.Loyalty.PersonalArea.Application.Services.GenerateNumberService;
using Talneren.Loyalty.PersonalArea.Modules;
using Talneren.Loyalty.PersonalArea.WebApi.Infrastructure;

namespace Talneren.Loyalty.PersonalArea.WebApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Switches Npgsql to its legacy DateTime-to-timestamp mapping. The switch is set
            // first, before anything can open a connection.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            var builder = WebApplication.CreateBuilder(args);
            var services = builder.Services;

            services.AddStorage(builder.Configuration);
            services.AddEventBus(builder.Configuration);
            services.AddModules();
            services.AddCustomizedMvc(GlobalConfiguration.Modules);
            services.AddCQRS(typeof(IStorage).Assembly);
            services.AddEventHandlers(typeof(IStorage).Assembly);
            services.AddScoped<ICreateSubscriptionsService, CreateSubscriptionsService>();
            services.AddScoped<IGenerateNumberService, GenerateNumberService>();
            services.AddScoped<IBonusBalanceService, BonusBalanceService>();
            services.AddScoped<ICalculateBonusBalanceService, CalculateBonusBalanceService>();
            // There are two ICalculateBonusBalanceService interfaces in different namespaces. The
            // full names keep this registration separate from the one on the line above.
            services.AddScoped<Application.Queries.BonusBalance.ICalculateBonusBalanceService,
                Application.Queries.BonusBalance.CalculateBonusBalanceService>();
            services.AddSwaggerGen(c => c.EnableAnnotations());
            // Anything that asks for a plain DbContext gets the same scoped IStorage instance. The
            // cast throws if the registered IStorage is not a DbContext.
            services.AddScoped<DbContext>(sp => (DbContext)sp.GetService<IStorage>());
            services.AddHealthChecks().AddDataBaseHealthCheck().AddRabbitMqHealthCheck();
            services.AddHostedService<EventBusHostedService>();

            var app = builder.Build();

            // Runs before app.Run, so storage setup finishes before any request is accepted.
            app.InitStorage();
            app.UseSwagger();
            app.UseSwaggerUI();
            app.UseHealthChecks();
            app.UseMvc();

            app.Run();
        }
    }
}
