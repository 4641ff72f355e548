/*
 * Runs the real PersonalArea web host against its own PostgreSQL database and RabbitMQ queue, both
 * named with a random suffix, and gives tests ways to drive and observe it. Publish sends events
 * as the CRM would. A probe queue collects the events the service publishes, which Event searches.
 * Db reads the service's storage and can poll it until a condition holds. Post and Get call the
 * HTTP API. The constructor sets up the environment before building the host and waits until the
 * service consumes its queue. Dispose stops the host, removes the queue and drops the test
 * database.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Talneren.Common.Events;
using Talneren.Loyalty.PersonalArea.Application;
using Talneren.Loyalty.PersonalArea.WebApi;
using Xunit;

namespace Talneren.Loyalty.PersonalArea.Tests
{
    /// <summary>
    /// The real PersonalArea host on its own PostgreSQL database and RabbitMQ queue, a probe queue bound to
    /// the events it publishes, and a publisher that feeds events in as the CRM does.
    /// </summary>
    public class PersonalAreaFixture : IDisposable
    {
        /// <summary>
        /// Direct exchange, so an event's name is its routing key both when publishing and when
        /// binding the probe.
        /// </summary>
        public const string Exchange = "talneren.loyalty";

        /// <summary>
        /// Event names the service publishes, which the probe queue binds to so Event can see them.
        /// </summary>
        private static readonly string[] Published =
        {
            "ContactCreated", "ContactUpdated", "ContactSubscriptionsUpdated", "PhoneConfirmed", "TrackContact",
            "CardCreated", "CardUpdated", "NeedSendSms", "NeedSendPush"
        };

        /// <summary>
        /// Eight hex characters that give this fixture's database and queue names of their own.
        /// </summary>
        private readonly string _suffix = Guid.NewGuid().ToString("N")[..8];
        private readonly WebApplicationFactory<Program> _factory;
        private readonly IConnection _rabbit;
        private readonly IModel _channel;
        /// <summary>
        /// Filled by the RabbitMQ consumer's thread and read by test threads, so it must be a
        /// concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<(string Name, JsonElement Body)> _received = new();

        public PersonalAreaFixture()
        {
            // The database name and queue carry the suffix. Both are set before the host is built
            // further down.
            Environment.SetEnvironmentVariable("DB_NAME", "personalarea_tests_" + _suffix);
            Environment.SetEnvironmentVariable("RMQ_QUEUE", Queue);
            // Each connection setting keeps any value already in the environment and falls back to
            // a local default only when unset.
            foreach (var (name, value) in new[] { ("DB_HOST", "localhost"), ("DB_PORT", "5432"), ("DB_USER", "postgres"),
                         ("DB_PASSWORD", "postgres"), ("RMQ_HOST", "localhost"), ("RMQ_USER", "guest"),
                         ("RMQ_PASSWORD", "guest"), ("RMQ_VIRTUAL_HOST", "/") })
                Environment.SetEnvironmentVariable(name, Env(name) ?? value);

            _rabbit = new ConnectionFactory
            {
                HostName = Env("RMQ_HOST"), UserName = Env("RMQ_USER"), Password = Env("RMQ_PASSWORD"),
                VirtualHost = Env("RMQ_VIRTUAL_HOST")
            }.CreateConnection();
            _channel = _rabbit.CreateModel();
            _channel.ExchangeDeclare(Exchange, ExchangeType.Direct, durable: true);
            // The probe queue is non-durable, exclusive and auto-deleted, so it disappears with
            // this connection.
            var probe = _channel.QueueDeclare("personalarea_tests_probe_" + _suffix, false, true, true).QueueName;
            foreach (var name in Published)
                _channel.QueueBind(probe, Exchange, name);
            var consumer = new EventingBasicConsumer(_channel);
            // Clone gives an element that no longer depends on the parsed document.
            consumer.Received += (_, a) =>
                _received.Enqueue((a.RoutingKey, JsonDocument.Parse(a.Body.ToArray()).RootElement.Clone()));
            // Auto-acknowledge, so received messages are never redelivered.
            _channel.BasicConsume(probe, true, consumer);

            _factory = new WebApplicationFactory<Program>();
            Client = _factory.CreateClient();
            // With a direct exchange, events published before the service's queue is bound and
            // consumed would be lost, so the constructor waits for a consumer.
            Until(() => QueueConsumers() > 0, "the service's queue has no consumer");
        }

        public string Queue => "personalarea_tests_" + _suffix;

        public HttpClient Client { get; }

        private static string Env(string name) => Environment.GetEnvironmentVariable(name);

        /// <summary>
        /// Reads the consumer count of the service's queue, or 0 when the queue does not exist yet.
        /// </summary>
        private uint QueueConsumers()
        {
            try
            {
                // A passive declare of a missing queue throws and closes its channel, so each
                // check opens a throwaway channel.
                using var channel = _rabbit.CreateModel();
                return channel.QueueDeclarePassive(Queue).ConsumerCount;
            }
            catch (RabbitMQ.Client.Exceptions.OperationInterruptedException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Polls every 100 ms until the condition holds, and throws a TimeoutException carrying the
        /// message once the time limit (15 seconds by default) has passed. The condition is always
        /// evaluated at least once.
        /// </summary>
        public static void Until(Func<bool> condition, string what, int seconds = 15)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(seconds))
                    throw new TimeoutException(what);
                Thread.Sleep(100);
            }
        }

        /// <summary>Publishes an event on the exchange as another service (the CRM) does.</summary>
        public void Publish(string name, IntegrationEvent @event)
        {
            // Marks the event as coming from the crm service.
            @event.From = "crm";
            var properties = _channel.CreateBasicProperties();
            properties.Persistent = true;
            // One channel is shared across calls, so publishing is locked.
            lock (_channel)
                _channel.BasicPublish(Exchange, name, properties,
                    Encoding.UTF8.GetBytes(JsonSerializer.Serialize(@event, @event.GetType())));
        }

        /// <summary>Waits for an event the service published.</summary>
        public JsonElement Event(string name, Func<JsonElement, bool> match)
        {
            // Events are never removed from the received queue, so a later call can match an event
            // an earlier test already saw.
            JsonElement found = default;
            // FirstOrDefault yields a default JsonElement, whose kind is Undefined, until a
            // matching event arrives.
            Until(() => (found = _received.Where(e => e.Name == name).Select(e => e.Body).FirstOrDefault(match))
                .ValueKind != JsonValueKind.Undefined, name + " was not published");
            // The service is expected to stamp its own queue name as the sender.
            Assert.Equal(Queue, found.GetProperty("From").GetString());
            return found;
        }

        public T Db<T>(Func<IStorage, T> query)
        {
            // Each query runs in a fresh scope, so it gets a new storage instance and sees what is
            // now in the database.
            using var scope = _factory.Services.CreateScope();
            return query(scope.ServiceProvider.GetRequiredService<IStorage>());
        }

        /// <summary>Waits until what the database holds satisfies the condition, and returns it.</summary>
        public T Db<T>(Func<IStorage, T> query, Func<T, bool> until)
        {
            T value = default;
            // Re-runs the query until the condition accepts its result, and returns that accepted
            // value.
            Until(() => until(value = Db(query)), "the database did not reach the expected state");
            return value;
        }

        public (HttpStatusCode Status, JsonElement Body) Post(string path, object body)
            => Read(Client.PostAsync(path, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")).Result);

        public (HttpStatusCode Status, JsonElement Body) Get(string path) => Read(Client.GetAsync(path).Result);

        private static (HttpStatusCode, JsonElement) Read(HttpResponseMessage response)
        {
            var text = response.Content.ReadAsStringAsync().Result;
            // Fails with the status and the raw text when the body is not a JSON object.
            Assert.True(text.StartsWith("{"), response.StatusCode + " " + text);
            return (response.StatusCode, JsonDocument.Parse(text).RootElement.Clone());
        }

        /// <summary>
        /// Gives 79 followed by nine digits, an 11-character number such as 79123456789.
        /// </summary>
        public static string NewPhone() => "79" + Random.Shared.NextInt64(100_000_000, 999_999_999);

        /// <summary>Creates a contact through contact/create and returns its loyalty id.</summary>
        public Guid CreateContact(object contact)
        {
            // The contact is wrapped in an object under a contact property, and the loyalty id is
            // read from data.loyaltyId.
            var (status, body) = Post("contact/create", new { contact });
            Assert.True(status == HttpStatusCode.OK, body.ToString());
            return body.GetProperty("data").GetProperty("loyaltyId").GetGuid();
        }

        public void Dispose()
        {
            // The host is stopped first so it no longer reads the queue or holds database
            // connections.
            _factory.Dispose();
            _channel.QueueDelete(Queue);
            _rabbit.Dispose();
            // Clearing Npgsql's pools closes idle pooled connections to the test database, and
            // FORCE ends any that remain, so the drop does not fail on open sessions. The drop
            // runs from the postgres database because a database cannot be dropped while connected
            // to it.
            NpgsqlConnection.ClearAllPools();
            using var connection = new NpgsqlConnection(
                $"Host={Env("DB_HOST")};Port={Env("DB_PORT")};Username={Env("DB_USER")};Password={Env("DB_PASSWORD")};Database=postgres");
            connection.Open();
            using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Env("DB_NAME")}\" WITH (FORCE)", connection);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// One PersonalAreaFixture is created for the whole PersonalArea collection, shared by its test
    /// classes and disposed after they finish.
    /// </summary>
    [CollectionDefinition("PersonalArea")]
    public class PersonalAreaCollection : ICollectionFixture<PersonalAreaFixture>
    {
    }
}
