/*
 * Runs the Processing web host in-process through WebApplicationFactory, with one random Name
 * serving as its queue, its registry database and the prefix of its workspace databases. Tests
 * drive it in three ways: they publish integration events on the direct exchange, they call its
 * HTTP routes with the auth header, and they query workspace databases through the host's own
 * storage factory. Events the host publishes are caught by a probe queue bound to the outgoing
 * routing keys. The constructor binds the probe and waits until the host consumes its queue, so
 * nothing a test publishes afterwards is dropped. Dispose stops the host, deletes its queue and
 * drops every database whose name starts with Name.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.Processing.Storage;
using Talneren.Loyalty.Processing.WebApi;
using Talneren.Loyalty.Processing.Workspaces.Application;
using Xunit;

namespace Talneren.Loyalty.Processing.Tests
{
    /// <summary>
    /// The real Processing host (WebApplicationFactory) on its own registry database, workspace prefix and queue;
    /// events go in on the exchange as the CRM sends them, and a probe queue catches what the host publishes.
    /// </summary>
    public class ProcessingFixture : IDisposable
    {
        /// <summary>
        /// Handed to the host as AUTH_KEY and sent by Post under the Token scheme by default;
        /// passing another key to Post yields a rejected request.
        /// </summary>
        public const string AuthKey = "processing-tests-key";
        private const string Exchange = "talneren.loyalty";

        /// <summary>
        /// Routing keys bound to the probe queue; only events published under these names reach
        /// _outgoing, so Published waits in vain for any other name.
        /// </summary>
        private static readonly string[] Outgoing =
            { "PurchaseCreated", "PurchaseUpdated", "PurchaseCompleted", "RefundCreated", "ContactCreated", "ProductCreated" };

        private readonly WebApplicationFactory<Program> _factory;
        private readonly HttpClient _client;
        private readonly IConnection _rabbit;
        private readonly IModel _channel;
        /// <summary>
        /// Filled on the RabbitMQ consumer thread and read by Published on the test thread, hence a
        /// concurrent queue; entries are never removed, so Published also matches events that
        /// arrived before it was called.
        /// </summary>
        private readonly ConcurrentQueue<(string Name, JsonElement Body)> _outgoing = new();
        /// <summary>
        /// Evaluated on first read of Bystander, so the workspace is added only if a test asks for
        /// it, and then once for the whole fixture.
        /// </summary>
        private readonly Lazy<Guid> _bystander;

        public ProcessingFixture()
        {
            // Only the delegate is stored here; AddWorkspace needs _factory and the bus, which
            // both exist by the time Bystander is first read.
            _bystander = new Lazy<Guid>(AddWorkspace);
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host =>
            {
                // Connection settings come from the environment or from the defaults in Setting,
                // so the host and this fixture reach the same database server and broker.
                foreach (var name in new[] { "DB_HOST", "DB_PORT", "DB_USER", "DB_PASSWORD", "RMQ_HOST", "RMQ_USER", "RMQ_PASSWORD", "RMQ_VIRTUAL_HOST" })
                    host.UseSetting(name, Setting(name));
                // Registry database, workspace prefix and queue all share Name, which lets Dispose
                // find every database by prefix.
                host.UseSetting("DB_NAME", Name);
                host.UseSetting("DB_PREFIX_NAME", Name);
                host.UseSetting("RMQ_QUEUE", Name);
                host.UseSetting("AUTH_KEY", AuthKey);
            });

            _rabbit = new ConnectionFactory
            {
                HostName = Setting("RMQ_HOST"), UserName = Setting("RMQ_USER"), Password = Setting("RMQ_PASSWORD"),
                VirtualHost = Setting("RMQ_VIRTUAL_HOST")
            }.CreateConnection();
            _channel = _rabbit.CreateModel();
            // Declared here as well so the probe binding works before the host declares the
            // exchange; the broker refuses a redeclaration with different arguments.
            _channel.ExchangeDeclare(Exchange, ExchangeType.Direct, durable: true);
            // Non-durable, exclusive and auto-delete: the probe queue belongs to this connection
            // and goes away with it.
            var probe = _channel.QueueDeclare(Name + "_probe", false, true, true).QueueName;
            foreach (var name in Outgoing)
                _channel.QueueBind(probe, Exchange, name);
            var consumer = new EventingBasicConsumer(_channel);
            // The root is cloned so the element stays valid after the JsonDocument and the
            // delivery buffer are gone.
            consumer.Received += (_, e) => _outgoing.Enqueue((e.RoutingKey, JsonDocument.Parse(e.Body.ToArray()).RootElement.Clone()));
            _channel.BasicConsume(probe, true, consumer);

            // Creating the client builds and starts the host, which has to happen before the host
            // can be seen consuming its queue.
            _client = _factory.CreateClient();
            // QueueDeclarePassive throws OperationInterruptedException while the host has not yet
            // declared its queue; that counts as not consuming yet.
            Wait(() => { try { return Consuming(); } catch (RabbitMQ.Client.Exceptions.OperationInterruptedException) { return false; } },
                "the service does not consume its queue");
        }

        /// <summary>The service's queue, registry database and workspace database prefix.</summary>
        public string Name { get; } = "processing_tests_" + Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// StorageTests also uses this; only the database name varies.
        /// </summary>
        public static string ConnectionString(string database) =>
            $"Host={Setting("DB_HOST")};Port={Setting("DB_PORT")};Username={Setting("DB_USER")};Password={Setting("DB_PASSWORD")};Database={database}";

        /// <summary>
        /// Environment variables win, otherwise local defaults apply; for example, an unset
        /// RMQ_PASSWORD falls through to "guest" and an unset DB_USER to "postgres".
        /// </summary>
        private static string Setting(string name) => Environment.GetEnvironmentVariable(name) ?? name switch
        {
            "DB_HOST" or "RMQ_HOST" => "localhost",
            "DB_PORT" => "5432",
            "DB_USER" or "DB_PASSWORD" => "postgres",
            "RMQ_VIRTUAL_HOST" => "/",
            _ => "guest"
        };

        /// <summary>Whether the host consumes its queue (bound to what it subscribes), so that published events reach it.</summary>
        private bool Consuming()
        {
            // A separate short-lived channel, because a failed passive declare closes its channel,
            // and _channel must stay open for the probe consumer.
            using var channel = _rabbit.CreateModel();
            return channel.QueueDeclarePassive(Name).ConsumerCount > 0;
        }

        /// <summary>
        /// Polls every 100 ms and fails the test with the given message once 20 seconds have
        /// passed; a condition already true on the first call returns at once.
        /// </summary>
        public static void Wait(Func<bool> done, string failure)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), failure);
                Thread.Sleep(100);
            }
        }

        public void Publish(string name, IntegrationEvent @event)
        {
            // Overwrites From on the caller's event so it looks as if the CRM sent it.
            @event.From = "crm";
            // Serializes publishes on the shared channel, which the probe consumer also uses.
            lock (_channel)
                _channel.BasicPublish(Exchange, name, null, Encoding.UTF8.GetBytes(JsonSerializer.Serialize(@event, @event.GetType())));
        }

        /// <summary>Adds a workspace as the program does (WorkspaceAdded on the bus) and waits for its registry row.</summary>
        public Guid AddWorkspace()
        {
            // Adding a workspace goes through the bus, so the id only becomes usable once the host
            // has written the registry row.
            var id = Guid.NewGuid();
            Publish("WorkspaceAdded", new WorkspaceAddedEvent { WorkspaceId = id });
            Wait(() => Registered(id), "workspace " + id + " was not added");
            return id;
        }

        /// <summary>A workspace that no test sends events to: what it holds must stay untouched.</summary>
        public Guid Bystander => _bystander.Value;

        public bool Registered(Guid workspaceId)
        {
            // IWorkspaceStorage is resolved in a fresh scope that is disposed after each check, so
            // every poll reads through a new instance.
            using var scope = _factory.Services.CreateScope();
            return scope.ServiceProvider.GetRequiredService<IWorkspaceStorage>().Workspace.Any(w => w.Id == workspaceId);
        }

        /// <summary>The workspace's database, opened by the host's own factory.</summary>
        public DbStorage Storage(Guid workspaceId) =>
            (DbStorage)_factory.Services.GetRequiredService<IDataStorageFactory>().GetDataStorageForWorkspace(workspaceId);

        /// <summary>
        /// The storage is disposed when query returns, so query must materialize its results (for
        /// example with ToList) rather than return a deferred query.
        /// </summary>
        public T Db<T>(Guid workspaceId, Func<DbStorage, T> query)
        {
            using var storage = Storage(workspaceId);
            return query(storage);
        }

        /// <summary>Waits until the workspace's database answers the query with true.</summary>
        public void Until(Guid workspaceId, Func<DbStorage, bool> holds, string failure) => Wait(() => Db(workspaceId, holds), failure);

        /// <summary>Posts to the route and asserts a successful answer; returns its data.</summary>
        public JsonElement Ok(Guid workspaceId, string path, object body)
        {
            var (status, result) = Post(workspaceId, path, body);
            // Requires both HTTP 200 and success true; the failure message carries the route,
            // status and body.
            Assert.True(status == HttpStatusCode.OK && result.GetProperty("success").GetBoolean(), path + ": " + status + " " + result);
            // Answers a default element (ValueKind Undefined) when the body has no data.
            return result.TryGetProperty("data", out var data) ? data : default;
        }

        public (HttpStatusCode Status, JsonElement Body) Post(Guid workspaceId, string path, object body, string key = AuthKey)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(body) };
            request.Headers.TryAddWithoutValidation("Authorization", "Token " + key);
            // Guid.Empty sends no X-Workspace header, for requests made without a workspace.
            if (workspaceId != Guid.Empty)
                request.Headers.Add("X-Workspace", workspaceId.ToString());
            return Read(_client.SendAsync(request).Result);
        }

        public (HttpStatusCode Status, JsonElement Body) Get(string path) => Read(_client.GetAsync(path).Result);

        private static (HttpStatusCode, JsonElement) Read(HttpResponseMessage response)
        {
            var text = response.Content.ReadAsStringAsync().Result;
            // Every non-empty answer must be a JSON object; an empty body becomes a default
            // element.
            Assert.True(text.Length == 0 || text.StartsWith("{"), response.StatusCode + " " + text);
            return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone());
        }

        /// <summary>Waits for an event the service published on the exchange; it carries the service's queue as From.</summary>
        public JsonElement Published(string name, Func<JsonElement, bool> match)
        {
            JsonElement found = default;
            // Rescans all captured events on each poll for the first one with that name that match
            // accepts; Undefined means none so far.
            Wait(() => (found = _outgoing.Where(e => e.Name == name).Select(e => e.Body).FirstOrDefault(match)).ValueKind != JsonValueKind.Undefined,
                name + " was not published");
            Assert.Equal(Name, found.GetProperty("From").GetString());
            return found;
        }

        public void Dispose()
        {
            // The host goes first, so it stops consuming and releases its database connections
            // before the queue and databases are removed.
            _factory.Dispose();
            _channel.QueueDelete(Name);
            _rabbit.Dispose();
            // Drops this process's pooled idle connections so they do not hold on to the databases
            // about to be dropped.
            NpgsqlConnection.ClearAllPools();
            using var connection = new NpgsqlConnection(ConnectionString("postgres"));
            connection.Open();
            var databases = new System.Collections.Generic.List<string>();
            // The pattern catches the registry database (exactly Name) and each workspace
            // database, whose name starts with Name.
            using (var reader = new NpgsqlCommand($"SELECT datname FROM pg_database WHERE datname LIKE '{Name}%'", connection).ExecuteReader())
                while (reader.Read())
                    databases.Add(reader.GetString(0));
            foreach (var database in databases)
                new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)", connection).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Every test class in this collection shares one fixture instance, and with it one host and
    /// one bystander workspace.
    /// </summary>
    [CollectionDefinition("Processing host")]
    public class ProcessingHostCollection : ICollectionFixture<ProcessingFixture>
    {
    }
}
