/*
 * Starts one CRM host per fixture. Its database, exchange and queue all share one freshly
 * generated name, so separate fixtures don't meet each other's rows or messages. The fixture also
 * keeps one broker connection for the tests' own publishing and listening. Tests publish events as
 * other services would, open EventQueue listeners bound to the shared exchange, and read rows back
 * with Scalar or Poll. Dispose tears things down in order: host first, then queue and exchange,
 * then the connection, then the Npgsql pools are cleared so the generated database can be dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using CreatioHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Talneren.Common.Events;
using Talneren.Tests;

namespace Talneren.Loyalty.BpmOnline.Tests
{
    /// <summary>The package started by stubs/CreatioHost on a database, exchange and queue of its own.</summary>
    public class CreatioHostFixture : IDisposable
    {
        /// <summary>
        /// Shared wait limit; EventQueue.Next gives up and throws once it has passed.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public readonly HostSettings Settings = HostSettings.FromEnvironment();
        public readonly CrmHost Host;
        private readonly IConnection _rabbit;

        public CreatioHostFixture()
        {
            // The chained assignment gives all three the same name: bpm_host_test_ followed by the
            // 32 hex digits of a new Guid. Dispose uses these same settings to delete them.
            Settings.DbName = Settings.RabbitMqExchange = Settings.RabbitMqQueue = "bpm_host_test_" + Guid.NewGuid().ToString("N");
            Host = CrmHost.Start(Settings, consume: true);
            _rabbit = new ConnectionFactory
            {
                HostName = Settings.RabbitMqHost, UserName = Settings.RabbitMqUser, Password = Settings.RabbitMqPassword,
                VirtualHost = Settings.RabbitMqVirtualHost
            }.CreateConnection();
        }

        /// <summary>A queue of the test's own, bound to the exchange for the named events.</summary>
        public EventQueue Listen(params string[] eventNames) => new EventQueue(_rabbit, Settings.RabbitMqExchange, eventNames);

        /// <summary>Publishes an event as another service (Processing, PersonalArea) does.</summary>
        public void Publish(string eventName, IntegrationEvent @event, string from = "processing")
        {
            // The sender is set on the caller's event object itself before serializing. The event
            // name becomes the routing key, and the body is the JSON of the whole event in UTF-8.
            @event.From = from;
            // A channel is opened per publish and closed right after.
            using (var channel = _rabbit.CreateModel())
            {
                channel.BasicPublish(Settings.RabbitMqExchange, eventName, null, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(@event)));
            }
        }

        /// <summary>The first column of the query's first row once it has one (null after the timeout).</summary>
        public object Poll(string sql) => ServiceProcess.Poll(() => Scalar(sql), value => value != null);

        /// <summary>
        /// Opens a new connection for every call. A database NULL comes back as null, and so does
        /// an empty result, which is what lets Poll read null as "nothing yet".
        /// </summary>
        public object Scalar(string sql)
        {
            using (var connection = new NpgsqlConnection(Settings.ConnectionString))
            {
                connection.Open();
                var value = new NpgsqlCommand(sql, connection).ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public void Dispose()
        {
            // Disposing the host first ends its use of the queue and database before they are
            // deleted.
            Host.Dispose();
            using (var channel = _rabbit.CreateModel())
            {
                channel.QueueDelete(Settings.RabbitMqQueue);
                channel.ExchangeDelete(Settings.RabbitMqExchange);
            }
            _rabbit.Dispose();
            // Clearing the pools closes idle pooled connections to the test database. Together
            // with WITH (FORCE), this lets the DROP go through even though connections were opened
            // to it.
            NpgsqlConnection.ClearAllPools();
            // Connects to the postgres database because PostgreSQL refuses to drop the database a
            // session is connected to.
            using (var connection = new NpgsqlConnection(Settings.ServerConnectionString + ";Database=postgres"))
            {
                connection.Open();
                new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Settings.DbName}\" WITH (FORCE)", connection).ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Gathers every message delivered to a server-named queue on the consumer's thread and lets a
    /// test wait for a particular one. The Guid overload of Next matches on RecordId, or on Id when
    /// RecordId is absent or empty.
    /// </summary>
    public class EventQueue : IDisposable
    {
        private readonly IModel _channel;
        /// <summary>
        /// Thread-safe hand-off from the consumer callback to Next; each item holds the routing key
        /// and the parsed body.
        /// </summary>
        private readonly BlockingCollection<(string Name, JObject Body)> _received = new BlockingCollection<(string, JObject)>();

        public EventQueue(IConnection rabbit, string exchange, string[] eventNames)
        {
            _channel = rabbit.CreateModel();
            // QueueDeclare with no arguments makes a server-named, exclusive, auto-delete queue,
            // so it disappears once its consumer is gone or the connection closes.
            var queue = _channel.QueueDeclare().QueueName;
            // One binding per event name, with the name as routing key. Events published before
            // this point never reach the queue, which is why tests open a listener before they
            // act.
            foreach (var name in eventNames) _channel.QueueBind(queue, exchange, name);
            var consumer = new EventingBasicConsumer(_channel);
            consumer.Received += (_, e) => _received.Add((e.RoutingKey, JObject.Parse(Encoding.UTF8.GetString(e.Body.Span))));
            // Auto-acknowledge: a message counts as delivered as soon as it reaches the callback
            // above.
            _channel.BasicConsume(queue, true, consumer);
        }

        /// <summary>The next event of that name whose RecordId (or Id) is the given one; others are passed over.</summary>
        public JObject Next(string eventName, Guid recordId) =>
            Next(eventName, body => ((Guid?)body["RecordId"] is Guid r && r != Guid.Empty ? r : (Guid?)body["Id"]) == recordId, recordId.ToString());

        /// <summary>The next event of that name that matches; others are passed over.</summary>
        public JObject Next(string eventName, Func<JObject, bool> match, string description = "the match")
        {
            // Waits in 200 ms slices until Timeout. A taken message with another name, or one that
            // fails the match, is dropped and not put back, so a later Next can't see it. For that
            // reason tests must read events in the order they were published.
            var deadline = DateTime.UtcNow + CreatioHostFixture.Timeout;
            while (DateTime.UtcNow < deadline)
            {
                if (!_received.TryTake(out var item, TimeSpan.FromMilliseconds(200))) continue;
                if (item.Name == eventName && match(item.Body)) return item.Body;
            }
            // The description only shapes the message, e.g. "No PromoStopped for the match" when
            // no description was given.
            throw new TimeoutException($"No {eventName} for {description}");
        }

        /// <summary>
        /// Disposing the channel ends the consumer, which also lets the auto-delete queue go.
        /// </summary>
        public void Dispose() => _channel.Dispose();
    }
}
