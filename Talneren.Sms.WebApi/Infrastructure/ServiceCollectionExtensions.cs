/*
 * Registers the SMS service's PostgreSQL storage, RabbitMQ event bus and SMS provider in
 * dependency injection, all read from flat configuration keys. Storage builds a Npgsql connection
 * string from the DB_* keys and pools up to 64 contexts. The event bus binds the RMQ_* keys to
 * RabbitMqOptions and starts a hosted service that runs the bus. The provider is found by scanning
 * provider DLLs next to the executing assembly for an ISmsService type whose SmsProviderAttribute
 * name matches SERVICE_PROVIDER.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Common.EventBusRabbitMq.Extensions;
using Talneren.Sms.Application;
using Talneren.Sms.Application.Services;
using Talneren.Sms.Storage;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Talneren.Sms.WebApi.Infrastructure
{
	public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddStorage(this IServiceCollection services, IConfiguration configuration)
        {
			string connectionString = GetDatabaseConnectionString(configuration);
			// The final argument, 64, is the pool size for reused DbStorage instances that are
			// resolved through IStorage.
			services
				.AddEntityFrameworkNpgsql()
				.AddDbContextPool<IStorage, DbStorage>(options => options.UseNpgsql(connectionString), 64);

			return services;
		}

		private static string GetDatabaseConnectionString(IConfiguration configuration)
		{
			// For example, DB_HOST=db and DB_PORT=5432 yield "Host=db;Port=5432;Database=…". A
			// missing key concatenates as an empty value.
			return "Host=" + configuration["DB_HOST"] +
				";Port=" + configuration["DB_PORT"] +
				";Database=" + configuration["DB_NAME"] +
				";Username=" + configuration["DB_USER"] +
				";Password=" + configuration["DB_PASSWORD"];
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
				// The exchange name is fixed in code rather than read from configuration.
				c.ExchangeName = "talneren.loyalty";
				c.StrictConsumeOrder = false; //Не строгий порядок выборки сообщений. Это позволит обрабатывать сообщения в несколько потоков.
			});

			services.AddRabbitMqEventBus();
			services.AddHostedService<EventBusHostedService>();

			return services;
		}

		public static IServiceCollection AddSmsProvider(this IServiceCollection service, IConfiguration configuration)
        {
			// Lowercasing here and on the attribute name in GetProviderType makes the provider
			// match case-insensitive.
			string providerName = (configuration["SERVICE_PROVIDER"])?.ToLower();
			Type? providerType = GetProviderType(providerName);
			if (providerType != null)
			{
				// Scoped lifetime gives each request scope its own provider instance.
				service.AddScoped(typeof(ISmsService), providerType);
			}
			else
			{
				// Startup fails here when no loaded assembly has a matching provider type.
				throw new Exception($"Can't find implementation of {providerName} provider");
			}
			return service;
        }

		private static Type? GetProviderType(string name)
		{
			// Only the directory of the executing assembly is searched, not its subfolders.
			var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var providerFiles = Directory.GetFiles(dir, "Talneren.Sms.Provider.*.dll");
			foreach (var file in providerFiles)
			{
				Assembly assembly = Assembly.LoadFile(file);

				Type? foundType = assembly.GetTypes().FirstOrDefault(t =>
					t.GetCustomAttribute<SmsProviderAttribute>()?.Name.ToLower() == name &&
					t.GetInterfaces().Contains(typeof(ISmsService)));

				// The first match found ends the search, so the file enumeration order decides
				// between duplicate provider names.
				if (foundType != null)
				{
					return foundType;
				}
			}
			return null;
		}
	}
}
