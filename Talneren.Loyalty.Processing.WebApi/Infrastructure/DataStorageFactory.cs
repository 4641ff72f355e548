/*
 * Builds storage objects for each workspace. Each workspace id maps to its own PostgreSQL
 * database, named from a configured prefix and the id. The connection string is assembled from
 * configuration on every call. The resulting DbStorage comes back as an IMigrator with its
 * WorkspaceId set, and SendToEventBusService casts it to IEventLog to read pending events.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Talneren.Common;
using Talneren.Loyalty.Processing.Storage;
using Talneren.Loyalty.Processing.Workspaces.Application;
using System;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public class DataStorageFactory : IDataStorageFactory
    {
        private readonly IConfiguration _configuration;
        private readonly IServiceProvider _serviceProvider;

        public DataStorageFactory(IConfiguration configuration, IServiceProvider serviceProvider)
        {
            _configuration = configuration;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Each call creates a new DbStorage; nothing is cached here. EF Core takes its internal
        /// services from the injected container instead of building its own.
        /// </summary>
        public IMigrator GetDataStorageForWorkspace(Guid workspaceId)
        {
            var connectionString = GetWorkspaceDatabaseConnectionString(_configuration, workspaceId);
            var options = new DbContextOptionsBuilder<DbStorage>()
                .UseNpgsql(connectionString)
                .UseInternalServiceProvider(_serviceProvider)
                .Options;

            return new DbStorage(options)
            {
                WorkspaceId = workspaceId
            };
        }

        /// <summary>
        /// The database name is the prefix, an underscore, then the Guid in its default hyphenated
        /// form. For example, prefix "loyalty" gives "loyalty_" followed by the 36-character id. A
        /// missing configuration key comes back as null from the indexer and appears as an empty
        /// value in the string.
        /// </summary>
        private static string GetWorkspaceDatabaseConnectionString(IConfiguration configuration, Guid workspaceId)
        {
            return $"Host={configuration["DB_HOST"]};" +
                $"Port={configuration["DB_PORT"]};" +
                $"Database={configuration["DB_PREFIX_NAME"]}_{workspaceId}" +
                $";Username={configuration["DB_USER"]}" +
                $";Password={configuration["DB_PASSWORD"]}";
        }

        public static readonly ILoggerFactory ConsoleLoggerFactory
           = LoggerFactory.Create(builder =>
           {
               builder.AddConsole();
           });
    }
}
