/*
 * Runs the Core worker's Program in-process against a database and queue that share one unique
 * name, so tests can drive it with real bus events. The constructor fills in environment
 * variables, builds the WebApplicationFactory and starts its host. It then opens a publisher and a
 * raw RabbitMQ connection and blocks until the worker consumes from its queue. Tests call Publish
 * to send events and WaitFor or Query to poll the worker's IStorage, each call in a new DI scope.
 * Dispose captures the connection string before stopping the worker, then drops the database and
 * deletes the queue.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RabbitMQ.Client;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Storage;
using Xunit;

namespace Talneren.Loyalty.Core.Tests
{
    /// <summary>
    /// Starts the real Core worker (its Program) on its own database and queue, and publishes events on the
    /// talneren.loyalty exchange through the RabbitMQ bus, as BpmOnline and Processing do.
    /// </summary>
    public class CoreWorkerFixture : IDisposable
    {
        /// <summary>
        /// Serves as both DB_NAME and RMQ_QUEUE, so each fixture instance gets its own database and
        /// queue.
        /// </summary>
        private readonly string _name = "core_tests_" + Guid.NewGuid().ToString("N");
        private readonly WebApplicationFactory<Program> _worker;
        private readonly EventBusRabbitMq _publisher;
        private readonly RabbitMQ.Client.IConnection _rabbit;

        public CoreWorkerFixture()
        {
            // Env keeps any value already in the process environment and uses the fallback only
            // when the variable is unset. Everything here is set before the factory below is
            // built.
            Environment.SetEnvironmentVariable("DB_HOST", Env("DB_HOST", "localhost"));
            Environment.SetEnvironmentVariable("DB_PORT", Env("DB_PORT", "5432"));
            Environment.SetEnvironmentVariable("DB_USER", Env("DB_USER", "postgres"));
            Environment.SetEnvironmentVariable("DB_PASSWORD", Env("DB_PASSWORD", "postgres"));
            Environment.SetEnvironmentVariable("DB_NAME", _name);
            Environment.SetEnvironmentVariable("RMQ_QUEUE", _name);
            // The publisher's queue name is fixed to "bpm"; the worker's queue is the unique name
            // set in RMQ_QUEUE.
            var options = new RabbitMqOptions
            {
                HostName = Env("RMQ_HOST", "localhost"),
                UserName = Env("RMQ_USER", "guest"),
                Password = Env("RMQ_PASSWORD", "guest"),
                VirtualHost = Env("RMQ_VIRTUAL_HOST", "/"),
                ExchangeName = "talneren.loyalty",
                QueueName = "bpm"
            };
            // Writes the resolved broker settings back into the environment so the worker connects
            // to the same broker as the publisher.
            foreach (var (key, value) in new[] { ("RMQ_HOST", options.HostName), ("RMQ_USER", options.UserName),
                         ("RMQ_PASSWORD", options.Password), ("RMQ_VIRTUAL_HOST", options.VirtualHost) })
                Environment.SetEnvironmentVariable(key, value);

            _worker = new WebApplicationFactory<Program>();
            // Reading Services makes WebApplicationFactory build and start the host now rather
            // than on first use.
            _ = _worker.Services;
            _publisher = new EventBusRabbitMq(options, null);
            // A second, plain connection used only to inspect and delete the worker's queue.
            _rabbit = new ConnectionFactory
            {
                HostName = options.HostName, UserName = options.UserName, Password = options.Password, VirtualHost = options.VirtualHost
            }.CreateConnection();
            // Returns only once the worker has a consumer on its queue, so events published by
            // tests have a bound, consumed queue to reach.
            Wait(() => _publisher.IsConnected && ConsumerCount() > 0);
        }

        /// <summary>
        /// Sets From to "bpm" before serializing with default System.Text.Json options, which keep
        /// the C# property names.
        /// </summary>
        public void Publish<T>(string name, T @event) where T : IntegrationEvent
        {
            @event.From = "bpm";
            _publisher.Publish(name, JsonSerializer.Serialize(@event));
        }

        /// <summary>Polls the Core database until the query returns true.</summary>
        public void WaitFor(Func<IStorage, bool> query) => Wait(() => Query(query));

        /// <summary>
        /// A new scope per call gives each query its own storage resolution and releases it when
        /// the query returns.
        /// </summary>
        public T Query<T>(Func<IStorage, T> query)
        {
            using var scope = _worker.Services.CreateScope();
            return query(scope.ServiceProvider.GetRequiredService<IStorage>());
        }

        public void Dispose()
        {
            // Must run before the worker is disposed, because its services are needed to read the
            // connection string. The cast requires the registered IStorage to be a DbContext.
            var database = Query(s => ((DbContext)s).Database.GetConnectionString());
            _worker.Dispose();
            using (var db = new DbStorage(new DbContextOptionsBuilder<DbStorage>().UseNpgsql(database).Options))
                db.Database.EnsureDeleted();

            // Removes the worker's unique queue from the broker.
            using (var channel = _rabbit.CreateModel())
                channel.QueueDelete(_name);
            _rabbit.Dispose();
            _publisher.Dispose();
        }

        /// <summary>
        /// A passive declare on a queue that does not exist yet throws
        /// OperationInterruptedException; that case counts as zero consumers.
        /// </summary>
        private uint ConsumerCount()
        {
            try
            {
                using var channel = _rabbit.CreateModel();
                return channel.QueueDeclarePassive(_name).ConsumerCount;
            }
            catch (RabbitMQ.Client.Exceptions.OperationInterruptedException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Checks first, then sleeps 100 ms between checks; after 20 seconds the Assert fails the
        /// test.
        /// </summary>
        private static void Wait(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out waiting for the Core worker");
                Thread.Sleep(100);
            }
        }

        private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
    }

    /// <summary>
    /// Every test class in the "core" collection shares one fixture instance, and xUnit does not
    /// run those classes in parallel with each other.
    /// </summary>
    [CollectionDefinition("core")]
    public class CoreCollection : ICollectionFixture<CoreWorkerFixture>
    {
    }
}
