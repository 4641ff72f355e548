// Stand-in for the Creatio application that loads the BpmOnline package (014): it keeps the CRM database (crm.sql),
// starts the package as Creatio's app-start listener does, hands entity saves and deletes to the package's
// IOn{Inserted,Updated,Deleted}Handler as Creatio's entity event listeners do, runs the package's jobs on its scheduler,
// and calls the package's registered services as a CRM page or business process would.
using System;
using System.IO;
using System.Linq;
using Common.Logging;
using Common.Logging.Simple;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Talneren.Loyalty.BpmOnline;
using Talneren.Loyalty.BpmOnline.Handlers;
using Talneren.Loyalty.BpmOnline.Services.Jobs;
using Talneren.Scheduler;
using Terrasoft.Core;
using Terrasoft.Core.Entities;
using Terrasoft.Core.Entities.Events;

namespace CreatioHost
{
    public class HostSettings
    {
        public string DbHost, DbPort, DbName, DbUser, DbPassword;
        public string RabbitMqHost, RabbitMqUser, RabbitMqPassword, RabbitMqVirtualHost, RabbitMqExchange, RabbitMqQueue;
        public string ProcessingUrl, AuthToken;

        public static HostSettings FromEnvironment()
        {
            string Env(string name, string value) => Environment.GetEnvironmentVariable(name) ?? value;
            return new HostSettings
            {
                DbHost = Env("DB_HOST", "localhost"), DbPort = Env("DB_PORT", "5432"), DbName = Env("DB_NAME", "creatio"),
                DbUser = Env("DB_USER", "postgres"), DbPassword = Env("DB_PASSWORD", "postgres"),
                RabbitMqHost = Env("RMQ_HOST", "localhost"), RabbitMqUser = Env("RMQ_USER", "guest"), RabbitMqPassword = Env("RMQ_PASSWORD", "guest"),
                RabbitMqVirtualHost = Env("RMQ_VIRTUAL_HOST", "/"), RabbitMqExchange = Env("RMQ_EXCHANGE", "talneren.loyalty"),
                RabbitMqQueue = Env("RMQ_QUEUE", "bpm"), ProcessingUrl = Env("PROCESSING_URL", null), AuthToken = Env("AUTH_KEY", null)
            };
        }

        public string ServerConnectionString => $"Host={DbHost};Port={DbPort};Username={DbUser};Password={DbPassword}";

        public string ConnectionString => ServerConnectionString + ";Database=" + DbName;
    }

    public class CrmHost : IDisposable
    {
        public const int UpdateSegmentsIntervalInSeconds = 60;

        private CrmHost(UserConnection userConnection)
        {
            UserConnection = userConnection;
        }

        public UserConnection UserConnection { get; }

        /// <summary>Creatio's start: the database, the package's services, and with <paramref name="consume"/> its bus subscriptions and jobs.</summary>
        public static CrmHost Start(HostSettings settings, bool consume)
        {
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            if (LogManager.Adapter is NoOpLoggerFactoryAdapter)
            {
                LogManager.Adapter = new ConsoleLoggerFactoryAdapter();
            }
            PrepareDatabase(settings);
            var userConnection = new UserConnection(new AppConnection(settings.ConnectionString));
            userConnection.AppConnection.EntityEventListeners.Add(new PackageEntityEventListener());
            Startup.ConfigureServices(userConnection);
            if (consume)
            {
                Startup.SubscribeToIntegrationEvents();
                var scheduler = Startup.ServiceProvider.GetInstance<IScheduler>();
                scheduler.Schedule(new SendToEventBusJob(), Constants.Jobs.SendToEventBusJobGroup, Constants.Jobs.SendToEventBusIntervalInSeconds);
                scheduler.Schedule(new UpdateSegmentsJob(), "UpdateSegmentsJobGroup", UpdateSegmentsIntervalInSeconds);
            }
            return new CrmHost(userConnection);
        }

        /// <summary>Saves an entity as a CRM page does: an existing one (by Id) is loaded and changed, else a new one is inserted.</summary>
        /// <param name="columnValues">"Column=value" each; an empty value is null.</param>
        public Guid Save(string schemaName, params string[] columnValues)
        {
            var values = columnValues.Select(v => v.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : null);
            var schema = UserConnection.EntitySchemaManager.GetInstanceByName(schemaName);
            var entity = schema.CreateEntity(UserConnection);
            if (!values.TryGetValue("Id", out var id) || !entity.FetchFromDB(Guid.Parse(id)))
            {
                entity.SetDefColumnValues();
            }
            foreach (var pair in values)
            {
                var column = schema.Columns.FindByName(pair.Key) ?? schema.Columns.First(c => c.ColumnValueName == pair.Key);
                entity.SetColumnValue(column, string.IsNullOrEmpty(pair.Value) ? null : new JValue(pair.Value).ToObject(column.ValueType));
            }
            entity.Save();
            return entity.PrimaryColumnValue;
        }

        public bool Delete(string schemaName, Guid id)
        {
            var entity = UserConnection.EntitySchemaManager.GetInstanceByName(schemaName).CreateEntity(UserConnection);
            return entity.FetchFromDB(id) && entity.Delete();
        }

        /// <summary>Calls a method of a service registered in the package's container; each argument is JSON or a plain string.</summary>
        public object Call(string serviceName, string methodName, params string[] args)
        {
            var serviceType = Startup.ServiceProvider.GetCurrentRegistrations().Select(r => r.ServiceType)
                .First(t => t.Name == serviceName || t.FullName == serviceName);
            var method = serviceType.GetMethods().Concat(serviceType.GetInterfaces().SelectMany(i => i.GetMethods()))
                .First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            var arguments = method.GetParameters().Select((p, i) => ParseArgument(args[i]).ToObject(p.ParameterType)).ToArray();
            return method.Invoke(Startup.ServiceProvider.GetInstance(serviceType), arguments);
        }

        public void Dispose()
        {
            Startup.ServiceProvider?.Dispose();
        }

        private static JToken ParseArgument(string arg)
        {
            try
            {
                return JToken.Parse(arg);
            }
            catch (JsonReaderException)
            {
                return new JValue(arg);
            }
        }

        private static void PrepareDatabase(HostSettings settings)
        {
            using (var connection = new NpgsqlConnection(settings.ServerConnectionString + ";Database=postgres"))
            {
                connection.Open();
                using (var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", connection))
                {
                    exists.Parameters.AddWithValue("name", settings.DbName);
                    if (exists.ExecuteScalar() == null)
                    {
                        new NpgsqlCommand($"CREATE DATABASE \"{settings.DbName}\"", connection).ExecuteNonQuery();
                    }
                }
            }
            using (var connection = new NpgsqlConnection(settings.ConnectionString))
            {
                connection.Open();
                new NpgsqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "crm.sql")), connection).ExecuteNonQuery();
                var command = new NpgsqlCommand("DELETE FROM \"SmrProcessingSettings\"; INSERT INTO \"SmrProcessingSettings\" VALUES " +
                    "(gen_random_uuid(), @host, @user, @password, @vhost, @exchange, @queue, @url, @token)", connection);
                command.Parameters.AddWithValue("host", settings.RabbitMqHost);
                command.Parameters.AddWithValue("user", settings.RabbitMqUser);
                command.Parameters.AddWithValue("password", settings.RabbitMqPassword);
                command.Parameters.AddWithValue("vhost", settings.RabbitMqVirtualHost);
                command.Parameters.AddWithValue("exchange", settings.RabbitMqExchange);
                command.Parameters.AddWithValue("queue", settings.RabbitMqQueue);
                command.Parameters.AddWithValue("url", (object)settings.ProcessingUrl ?? DBNull.Value);
                command.Parameters.AddWithValue("token", (object)settings.AuthToken ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Creatio's entity event listener for the package: every save and delete goes to its handlers.</summary>
        private class PackageEntityEventListener : BaseEntityEventListener
        {
            public override void OnInserted(object sender, EntityAfterEventArgs e) =>
                Startup.ServiceProvider.GetInstance<IOnInsertedHandler>().OnInserted((Entity)sender);

            public override void OnUpdated(object sender, EntityAfterEventArgs e) =>
                Startup.ServiceProvider.GetInstance<IOnUpdatedHandler>().OnUpdated((Entity)sender);

            public override void OnDeleted(object sender, EntityAfterEventArgs e) =>
                Startup.ServiceProvider.GetInstance<IOnDeletedHandler>().OnDeleted((Entity)sender);
        }

        /// <summary>Creatio writes the package's "Loyalty" log to its log files; here it goes to the console.</summary>
        private class ConsoleLoggerFactoryAdapter : AbstractSimpleLoggerFactoryAdapter
        {
            public ConsoleLoggerFactoryAdapter() : base(LogLevel.Info, true, true, true, "HH:mm:ss")
            {
            }

            protected override ILog CreateLogger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat) =>
                new ConsoleLogger(name, level, showLevel, showDateTime, showLogName, dateTimeFormat);
        }

        private class ConsoleLogger : AbstractSimpleLogger
        {
            public ConsoleLogger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat)
                : base(name, level, showLevel, showDateTime, showLogName, dateTimeFormat)
            {
            }

            protected override void WriteInternal(LogLevel level, object message, Exception exception)
            {
                var text = new System.Text.StringBuilder();
                FormatOutput(text, level, message, exception);
                Console.Error.WriteLine(text);
            }
        }
    }
}
