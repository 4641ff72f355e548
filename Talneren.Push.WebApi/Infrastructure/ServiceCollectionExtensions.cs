/*
 * Registration helpers for the Push Web API host: pooled PostgreSQL storage, the RabbitMQ bus with
 * the hosted service that subscribes it, and an IPushService chosen at start-up from provider
 * assemblies next to the host.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Common.EventBusRabbitMq.Extensions;
using Talneren.Push.Application;
using Talneren.Push.Application.Services;
using Talneren.Push.Storage;

namespace Talneren.Push.WebApi.Infrastructure
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddStorage(this IServiceCollection services, IConfiguration configuration)
        {
            // IStorage is the registered service, backed by a pool of up to 64 DbStorage contexts,
            // so Program maps DbContext to it separately; a missing DB_* key leaves its part of
            // the connection string empty.
            return services.AddDbContextPool<IStorage, DbStorage>(options => options.UseNpgsql(
                $"Host={configuration["DB_HOST"]};Port={configuration["DB_PORT"]};Database={configuration["DB_NAME"]};" +
                $"Username={configuration["DB_USER"]};Password={configuration["DB_PASSWORD"]}"), 64);
        }

        public static IServiceCollection AddEventBus(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<RabbitMqOptions>(c =>
            {
                c.HostName = configuration["RMQ_HOST"];
                c.UserName = configuration["RMQ_USER"];
                c.Password = configuration["RMQ_PASSWORD"];
                c.QueueName = configuration["RMQ_QUEUE"];
                c.VirtualHost = configuration["RMQ_VIRTUAL_HOST"];
                // The same fixed exchange as the Core worker; queue and connection settings come
                // from RMQ_* keys.
                c.ExchangeName = "talneren.loyalty";
            });

            // Returns the collection so registrations chain, adding the hosted service together
            // with the bus it uses.
            return services.AddRabbitMqEventBus().AddHostedService<EventBusHostedService>();
        }

        /// <summary>The provider whose [PushProvider] name is SERVICE_PROVIDER, from Talneren.Push.Provider.*.dll beside the host.</summary>
        public static IServiceCollection AddPushProvider(this IServiceCollection services, IConfiguration configuration)
        {
            // Lower-cased so the match against each attribute's Name ignores case:
            // SERVICE_PROVIDER=Sms matches a provider named "sms".
            var name = configuration["SERVICE_PROVIDER"]?.ToLower();
            // Only the executing assembly's own directory is searched; each matching file is
            // loaded and all its types are inspected. The first type with the matching name that
            // implements IPushService wins, and since Directory.GetFiles gives no guaranteed
            // order, which of two same-named providers is picked is not fixed.
            var type = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Talneren.Push.Provider.*.dll")
                .SelectMany(file => Assembly.LoadFile(file).GetTypes())
                .FirstOrDefault(t => t.GetCustomAttribute<PushProviderAttribute>()?.Name.ToLower() == name && t.GetInterfaces().Contains(typeof(IPushService)));

            // No match throws at registration, so a wrong provider name stops the host at start-up
            // instead of at the first push; a match is registered scoped.
            return services.AddScoped(typeof(IPushService), type ?? throw new Exception($"Can't find implementation of {name} provider"));
        }
    }
}
