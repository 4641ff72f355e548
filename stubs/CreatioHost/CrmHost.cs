// Stand-in for the Creatio application that loads the BpmOnline package (Talneren.Loyalty.BpmOnline): it keeps the CRM database (crm.sql),
// starts the package as Creatio's app-start listener does, hands entity saves and deletes to the package's
// IOn{Inserted,Updated,Deleted}Handler as Creatio's entity event listeners do, runs the package's jobs on its scheduler,
// and calls the package's registered services as a CRM page or business process would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Logging;
using Common.Logging.Simple;
using MiniExcelLibs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Talneren.Loyalty.BpmOnline;
using Talneren.Loyalty.BpmOnline.Handlers;
using ImportResult = Talneren.Loyalty.BpmOnline.Import.ImportResult;
using DbLogger = Talneren.Loyalty.BpmOnline.Import.DbLogger;
using BpmRemindingService = Talneren.Loyalty.BpmOnline.Import.BpmRemindingService;
using Talneren.Loyalty.BpmOnline.Import.Bonus;
using Talneren.Loyalty.BpmOnline.Import.Parser;
using Talneren.Loyalty.BpmOnline.Services;
using Talneren.Loyalty.BpmOnline.Services.Jobs;
using Talneren.Scheduler;
using Terrasoft.Core;
using Terrasoft.Core.DB;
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

        /// <summary>The caption of the reminder a bonus import ends with: {0} rows added of {1}, from file {2}.</summary>
        public const string BonusImportCaptionTemplate = "Импорт бонусов из файла {2}: добавлено {0} из {1}";

        private CrmHost(UserConnection userConnection)
        {
            UserConnection = userConnection;
        }

        public UserConnection UserConnection { get; }

        /// <summary>The user's message channel that services posting progress (RFM segmentation) are handed.</summary>
        public NotificationChannel Notifications { get; } = new NotificationChannel();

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

        /// <summary>Calls a method of a service registered in the package's container; each argument is JSON or a plain string.
        /// Optional parameters may be left out; a notification channel parameter gets the host's <see cref="Notifications"/>.</summary>
        public object Call(string serviceName, string methodName, params string[] args)
        {
            var serviceType = Startup.ServiceProvider.GetCurrentRegistrations().Select(r => r.ServiceType)
                .First(t => t.Name == serviceName || t.FullName == serviceName);
            foreach (var method in serviceType.GetMethods().Concat(serviceType.GetInterfaces().SelectMany(i => i.GetMethods())).Where(m => m.Name == methodName))
            {
                var parameters = method.GetParameters().Where(p => p.ParameterType != typeof(INotificationChannel)).ToList();
                if (args.Length > parameters.Count || args.Length < parameters.Count(p => !p.IsOptional)) continue;
                object[] arguments;
                try
                {
                    arguments = method.GetParameters().Select(p => p.ParameterType == typeof(INotificationChannel) ? Notifications
                        : parameters.IndexOf(p) < args.Length ? ParseArgument(args[parameters.IndexOf(p)]).ToObject(p.ParameterType) : p.DefaultValue).ToArray();
                }
                catch (Exception)
                {
                    continue; // the arguments are of another overload
                }
                return method.Invoke(Startup.ServiceProvider.GetInstance(serviceType), arguments);
            }
            throw new MissingMethodException(serviceName, methodName);
        }

        /// <summary>Creatio's Excel import of bonuses: the rows under the sheet's header, each cell keyed by its column letter,
        /// go to the package's BonusImportService, which adds them in the background and ends with a reminder.</summary>
        public ImportResult ImportBonuses(string path)
        {
            var fileName = Path.GetFileName(path);
            var rows = MiniExcel.Query(path).Skip(1)
                .Select(row => ((IDictionary<string, object>)row).Where(cell => cell.Value != null)
                    .Select(cell => new ImportDataDto(cell.Key, Convert.ToString(cell.Value))).ToList())
                .Where(cells => cells.Count > 0).ToList();
            return new BonusImportService(new AddBonusService(UserConnection,
                new BpmRemindingService(UserConnection, fileName, BonusImportCaptionTemplate), new DbLogger(UserConnection, fileName))).Import(rows);
        }

        /// <summary>The caption of the first reminder created since the time, as the user sees it when the import ends; null if none yet.</summary>
        public string FindReminding(DateTime since) =>
            new Select(UserConnection).Column("Description").From("Reminding")
                .Where("CreatedOn").IsGreaterOrEqual(Column.Parameter(since)).OrderByAsc("CreatedOn").ExecuteScalar<string>();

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

        /// <summary>Creatio's client message channel: what the package posts to the user's page is printed and kept.</summary>
        public class NotificationChannel : INotificationChannel
        {
            public List<string> Messages { get; } = new List<string>();

            public void PostMessage(string senderName, object message)
            {
                var text = senderName + " " + JsonConvert.SerializeObject(message);
                lock (Messages) Messages.Add(text);
                Console.WriteLine(text);
            }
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
