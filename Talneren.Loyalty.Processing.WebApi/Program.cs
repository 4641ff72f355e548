/*
 * Builds and runs the processing web host, whose business data is split into one database per
 * workspace. A workspace registry context is bound to the configured connection string. Each
 * request scope resolves IStorage by asking the singleton IDataStorageFactory for the database of
 * the current workspace id. After that come the event bus, modules and MVC, CQRS handlers, event
 * handlers from both the processing and workspace assemblies, the domain and storage services, and
 * token authentication. After Build the registry schema is ensured inside a short-lived scope, and
 * then the Swagger, health-check, authentication and MVC middleware are added in that order.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.EventHandler;
using Talneren.Common.Events;
using Talneren.Common.HealthCheck;
using Talneren.Common.WebApi.CQRS;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Application.Services;
using Talneren.Loyalty.Processing.Application.Services.BonusBalance;
using Talneren.Loyalty.Processing.Application.Services.CustomFields;
using Talneren.Loyalty.Processing.Application.Services.PromoCodeServices;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Interfaces;
using Talneren.Loyalty.Processing.Domain.Services;
using Talneren.Loyalty.Processing.Storage;
using Talneren.Loyalty.Processing.WebApi.Infrastructure;
using Talneren.Loyalty.Processing.WebApi.Modules;
using Talneren.Loyalty.Processing.Workspaces.Application;
using Talneren.Loyalty.Processing.Workspaces.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.WebApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Switches Npgsql to its legacy DateTime mapping. It is set first so it is in force
            // before any context is created.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            var builder = WebApplication.CreateBuilder(args);
            var services = builder.Services;

            // Workspaces: the registry on DB_NAME, and IStorage = the current workspace's database.
            services.AddMemoryCache();
            services.AddEntityFrameworkNpgsql();
            services.AddDbContext<IWorkspaceStorage, WorkspaceStorage>(o =>
                o.UseNpgsql(Infrastructure.ServiceCollectionExtensions.GetDatabaseConnectionString(builder.Configuration)));
            // A plain DbContext here is the registry context, not a workspace database. Consumers
            // of DbContext therefore see the registry rather than the current workspace's storage.
            services.AddScoped<DbContext>(sp => (DbContext)sp.GetService<IWorkspaceStorage>());
            // One factory serves every scope and every workspace for the application's lifetime.
            services.AddSingleton<IDataStorageFactory, DataStorageFactory>();
            services.AddHttpContextAccessor();
            services.AddScoped<IWorkspaceProvider, WorkspaceProvider>();
            // The result is cached per scope, so all services in one request share one workspace
            // storage. Calling .Value on the workspace id means a scope with no current workspace
            // cannot resolve IStorage.
            services.AddScoped(sp => (IStorage)sp.GetService<IDataStorageFactory>()
                .GetDataStorageForWorkspace(sp.GetService<IWorkspaceProvider>().GetCurrentWorkspaceId().Value));
            services.AddSingleton<ISendToEventBusService, SendToEventBusService>();

            services.AddEventBus(builder.Configuration);
            services.AddModules();
            // GlobalConfiguration.Modules is a static list that starts empty. MVC receives it
            // right after AddModules.
            services.AddCustomizedMvc(GlobalConfiguration.Modules);
            services.AddCQRS(typeof(IStorage).Assembly);
            services.AddEventHandlers(typeof(IStorage).Assembly);
            // Handlers are scanned from the workspace assembly as well, so events about workspaces
            // are handled by this host too.
            services.AddEventHandlers(typeof(IWorkspaceStorage).Assembly);
            // When several IEventHandler services are registered, Microsoft DI resolves a single
            // one as the last registration added. Keeping this line after the AddEventHandlers
            // calls makes IntegrationEventHandler that one.
            services.AddSingleton<IEventHandler, Infrastructure.IntegrationEventHandler>();

            services.AddScoped<ICalculateDiscountService, CalculateDiscountService>();
            services.AddScoped<IAllowBonusPaymentService, AllowBonusPaymentService>();
            services.AddScoped<IBonusChargeService, BonusChargeService>();
            services.AddScoped<IPossibleDiscountService, PossibleDiscountService>();
            services.AddScoped<IProductMinPriceService, ProductMinPriceService>();
            services.AddScoped<IActivateCardService, ActivateCardService>();
            // A single instance is shared by all requests and therefore by every workspace.
            services.AddSingleton<CalculateReCheckerStore>();

            services.AddScoped<ICache, SharedMemoryCache>();
            services.AddScoped<IShopStorage, ShopStorage>();
            services.AddScoped<IBrandStorage, BrandStorage>();
            services.AddScoped<ICashdeskStorage, CashdeskStorage>();
            services.AddScoped<IBonusTypeStorage, BonusTypeStorage>();
            services.AddScoped<IContactSegmentStorage, ContactSegmentStorage>();
            services.AddScoped<IContactInSegmentStorage, ContactInSegmentStorage>();
            services.AddScoped<IProductSegmentStorage, ProductSegmentStorage>();
            services.AddScoped<IProductInSegmentStorage, ProductInSegmentStorage>();
            services.AddScoped<IProductPriceStorage, ProductPriceStorage>();
            services.AddScoped<IPriceListStorage, PriceListStorage>();
            services.AddScoped<IShopSegmentStorage, ShopSegmentStorage>();
            services.AddScoped<IPromotionStorage, PromotionStorage>();

            services.AddScoped<IContactService, ContactService>();
            services.AddScoped<IPurchaseProductsConverter, PurchaseProductsConverter>();
            services.AddScoped<IPromoCodeService, PromoCodeService>();
            services.AddScoped<ICreatePaymentsService, CreatePaymentsService>();
            services.AddScoped<ICreateExpenseByBonusPaymentService, CreateExpenseByBonusPaymentService>();
            services.AddScoped<IBonusBalanceService, BonusBalanceService>();
            services.AddScoped<ICalculateBonusBalanceService, CalculateBonusBalanceService>();
            services.AddScoped<IConvertCustomFieldsService, ConvertCustomFieldsService>();

            // The scheme name appears twice. AddAuthentication makes "Token" the default scheme,
            // and AddScheme binds TokenAuthenticationHandler to that name.
            services.AddAuthentication("Token")
                .AddScheme<AuthenticationSchemeOptions, TokenAuthenticationHandler>("Token", null);
            services.AddSwaggerGen(c => c.EnableAnnotations());
            services.AddHealthChecks().AddDataBaseHealthCheck().AddRabbitMqHealthCheck();
            services.AddHostedService<EventBusHostedService>();

            var app = builder.Build();

            // The registry context is scoped, so it is resolved in a temporary scope that disposes
            // it afterwards. Resolving it from the root provider is rejected when scope validation
            // is on.
            using (var scope = app.Services.CreateScope())
            {
                scope.ServiceProvider.GetService<IWorkspaceStorage>().ApplyMigrations();
            }

            app.UseSwagger();
            app.UseSwaggerUI();
            app.UseHealthChecks();
            // Must precede UseMvc so that controllers see the user set by the Token handler.
            app.UseAuthentication();
            app.UseMvc();

            app.Run();
        }
    }
}
