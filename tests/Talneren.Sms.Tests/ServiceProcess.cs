/*
 * Starts a service host as a separate dotnet process from its build output, with environment
 * settings that point it at its own database and queue (both named from a random suffix) and at a
 * free loopback port. The constructor returns only after the service answers /health and consumes
 * its queue; otherwise it kills the process and throws with the captured output. The instance then
 * serves as the test's client: Get, Post and List call the HTTP API, and the static Publish sends
 * events on the exchange. Dispose kills the process, then deletes its queue and drops its
 * database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Npgsql;
using RabbitMQ.Client;
using Talneren.Common.Events;
using Talneren.Common.WebApi;

namespace Talneren.Tests
{
    /// <summary>
    /// A service host started as its own process (from its build output) with the settings a user sets,
    /// on its own database and queue, and the client side of it: the exchange and the HTTP API.
    /// </summary>
    public class ServiceProcess : IDisposable
    {
        /// <summary>
        /// Web defaults: camelCase names, matched case-insensitively.
        /// </summary>
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private readonly Process _process;
        private readonly string _name;
        private readonly StringBuilder _output = new StringBuilder();

        public ServiceProcess(string hostFolder, string assembly, string name, IDictionary<string, string> settings)
        {
            // The same unique name becomes both DB_NAME and RMQ_QUEUE.
            _name = name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var port = FreePort();
            var info = new ProcessStartInfo("dotnet", Path.Combine(Output(hostFolder), assembly + ".dll"))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // The caller's settings come after the defaults and are written through the indexer,
            // so any of them overrides a default of the same key.
            foreach (var setting in new Dictionary<string, string>
                     {
                         ["DB_HOST"] = Setting("DB_HOST", "localhost"), ["DB_PORT"] = Setting("DB_PORT", "5432"), ["DB_NAME"] = _name,
                         ["DB_USER"] = Setting("DB_USER", "postgres"), ["DB_PASSWORD"] = Setting("DB_PASSWORD", "postgres"),
                         ["RMQ_HOST"] = Setting("RMQ_HOST", "localhost"), ["RMQ_USER"] = Setting("RMQ_USER", "guest"),
                         ["RMQ_PASSWORD"] = Setting("RMQ_PASSWORD", "guest"), ["RMQ_VIRTUAL_HOST"] = Setting("RMQ_VIRTUAL_HOST", "/"),
                         ["RMQ_QUEUE"] = _name, ["ASPNETCORE_URLS"] = "http://127.0.0.1:" + port
                     }.Concat(settings))
                info.Environment[setting.Key] = setting.Value;

            _process = Process.Start(info);
            // Output and error lines arrive on separate threads, hence the lock on the shared
            // buffer.
            _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            // UseProxy false keeps the test's own calls off any configured proxy, so they go
            // straight to the loopback port.
            Http = new HttpClient(new HttpClientHandler { UseProxy = false }) { BaseAddress = new Uri("http://127.0.0.1:" + port) };
            // Polls for up to 60 seconds and stops early when the process exits; a false result
            // means it never became healthy and consuming.
            if (!Poll(() => !_process.HasExited && Healthy() && ConsumerCount() > 0, started => started || _process.HasExited, 60))
            {
                _process.Kill(true);
                throw new Exception(name + " did not start:\n" + _output);
            }
        }

        public HttpClient Http { get; }

        public static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        /// <summary>Publishes the events on the exchange, back to back, as another service does.</summary>
        public static void Publish(string eventName, params IntegrationEvent[] events)
        {
            // Opens a new connection for each call; events go to the fixed exchange with the event
            // name as routing key, and From is left as the caller set it.
            using var connection = Broker().CreateConnection();
            using var channel = connection.CreateModel();
            foreach (var @event in events)
                channel.BasicPublish("talneren.loyalty", eventName, null, JsonSerializer.SerializeToUtf8Bytes(@event, @event.GetType()));
        }

        public T Get<T>(string url)
        {
            // GetStringAsync throws on a non-success status, surfacing here as an
            // AggregateException from Result.
            return JsonSerializer.Deserialize<T>(Http.GetStringAsync(url).Result, Json);
        }

        public (HttpStatusCode Status, JsonElement Body) Post(string url, object body)
        {
            var response = Http.PostAsync(url, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")).Result;
            // The answer must be JSON; an empty body makes JsonDocument.Parse throw.
            return (response.StatusCode, JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement);
        }

        /// <summary>Asks the list route until it answers at least count items.</summary>
        public T[] List<T>(string url, int count) => Poll(() => Get<ApiResult<T[]>>(url).Data, items => items.Length >= count);

        /// <summary>
        /// Calls get at least once, then every 200 ms until done accepts the value or the time runs
        /// out; the last value is returned either way, without failing.
        /// </summary>
        public static T Poll<T>(Func<T> get, Func<T, bool> done, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            var value = get();
            while (!done(value) && DateTime.UtcNow < until)
            {
                Thread.Sleep(200);
                value = get();
            }

            return value;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, and WaitForExit makes sure the service has
            // let go of its connections before cleanup.
            _process.Kill(true);
            _process.WaitForExit();
            using (var connection = Broker().CreateConnection())
            using (var channel = connection.CreateModel())
                channel.QueueDelete(_name);
            NpgsqlConnection.ClearAllPools();
            using var db = new NpgsqlConnection($"Host={Setting("DB_HOST", "localhost")};Port={Setting("DB_PORT", "5432")};" +
                                                $"Username={Setting("DB_USER", "postgres")};Password={Setting("DB_PASSWORD", "postgres")};Database=postgres");
            db.Open();
            new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_name}\" WITH (FORCE)", db).ExecuteNonQuery();
        }

        private bool Healthy()
        {
            // Connection failures while the service is starting surface as AggregateException from
            // Result and count as not healthy.
            try { return Http.GetAsync("/health").Result.StatusCode == HttpStatusCode.OK; }
            catch (AggregateException) { return false; }
        }

        private uint ConsumerCount()
        {
            using var connection = Broker().CreateConnection();
            using var channel = connection.CreateModel();
            // The queue is not declared yet, which counts as zero consumers.
            try { return channel.QueueDeclarePassive(_name).ConsumerCount; }
            catch (RabbitMQ.Client.Exceptions.OperationInterruptedException) { return 0; }
        }

        private static ConnectionFactory Broker() => new ConnectionFactory
        {
            HostName = Setting("RMQ_HOST", "localhost"), UserName = Setting("RMQ_USER", "guest"),
            Password = Setting("RMQ_PASSWORD", "guest"), VirtualHost = Setting("RMQ_VIRTUAL_HOST", "/")
        };

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port; the listener is stopped again so the
            // service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The host's own build output: same configuration and framework folders as this test project's.
        private static string Output(string hostFolder)
        {
            // Walks up from the test binaries to the test project folder (the first folder with a
            // csproj), then up to the solution root; the host's output is then taken from the host
            // folder with the same relative path, such as bin/<configuration>/<framework>.
            var project = new DirectoryInfo(AppContext.BaseDirectory);
            while (!project.GetFiles("*.csproj").Any())
                project = project.Parent;
            var root = project;
            while (!root.GetFiles("Talneren.sln").Any())
                root = root.Parent;
            return Path.Combine(root.FullName, hostFolder, Path.GetRelativePath(project.FullName, AppContext.BaseDirectory));
        }
    }
}
