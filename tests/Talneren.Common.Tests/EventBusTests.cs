/*
 * Integration tests that run a RabbitMQ event bus against a live broker, with host and credentials
 * from the RMQ_* variables or local guest defaults. Each test class instance uses a fresh exchange
 * and queue name. It builds a service container with the bus and this assembly's handlers, routes
 * the OrderPlaced and Flaky keys to IEventHandler, and waits until the bus is connected. Tests
 * publish JSON, then poll the handlers' static queues with WaitFor. Those queues are shared by all
 * tests, so every check picks out its own event by id. Dispose closes the container and deletes
 * the queue and exchange over a separate connection.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using RabbitMQ.Client;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Common.EventBusRabbitMq.Extensions;
using Talneren.Common.EventHandler;
using Talneren.Common.Events;
using Xunit;

namespace Talneren.Common.Tests
{
    public class OrderPlacedEvent : IntegrationEvent
    {
        public Guid OrderId { get; set; }
        public string Number { get; set; }
        public double Amount { get; set; }
    }

    public class FlakyEvent : IntegrationEvent
    {
    }

    public class OrderPlacedEventHandler : IIntegrationEventHandler<OrderPlacedEvent>
    {
        /// <summary>
        /// Static so a test can read what the container-created handler received; nothing here
        /// clears it, so entries from earlier tests stay.
        /// </summary>
        public static readonly ConcurrentQueue<OrderPlacedEvent> Received = new ConcurrentQueue<OrderPlacedEvent>();

        public void Handle(OrderPlacedEvent @event) => Received.Enqueue(@event);
    }

    public class FlakyEventHandler : IIntegrationEventHandler<FlakyEvent>
    {
        public static readonly ConcurrentQueue<Guid> Calls = new ConcurrentQueue<Guid>();

        public void Handle(FlakyEvent @event)
        {
            Calls.Enqueue(@event.EventId);
            // Counts the calls for this EventId, including this one, so the first delivery of each
            // event throws and any later one returns. For example, the first call gives a count of
            // 1 and throws; a redelivery gives 2 and succeeds.
            if (Calls.Count(id => id == @event.EventId) == 1)
                throw new InvalidOperationException("first delivery fails");
        }
    }

    public class EventBusTests : IDisposable
    {
        /// <summary>
        /// Unique names keep test runs apart on a shared broker. These values are copied into the
        /// container's options below, and Connect, the own-event check and cleanup also read them.
        /// </summary>
        private readonly RabbitMqOptions _options = new RabbitMqOptions
        {
            HostName = Env("RMQ_HOST", "localhost"),
            UserName = Env("RMQ_USER", "guest"),
            Password = Env("RMQ_PASSWORD", "guest"),
            VirtualHost = Env("RMQ_VIRTUAL_HOST", "/"),
            ExchangeName = "common-tests-" + Guid.NewGuid().ToString("N"),
            QueueName = "common-tests-" + Guid.NewGuid().ToString("N"),
            StrictConsumeOrder = true
        };

        private readonly ServiceProvider _provider;
        private readonly IEventBus _bus;

        public EventBusTests()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.Configure<RabbitMqOptions>(o =>
            {
                o.HostName = _options.HostName;
                o.UserName = _options.UserName;
                o.Password = _options.Password;
                o.VirtualHost = _options.VirtualHost;
                o.ExchangeName = _options.ExchangeName;
                o.QueueName = _options.QueueName;
                o.StrictConsumeOrder = true;
            });
            services.AddRabbitMqEventBus();
            services.AddEventHandlers(typeof(EventBusTests).Assembly);
            _provider = services.BuildServiceProvider();

            var eventHandler = _provider.GetRequiredService<IEventHandler>();
            var config = new SubscriptionConfig();
            // The routing key named here must match the one the tests pass to Publish, or the
            // message reaches no handler.
            config.Subscribe<OrderPlacedEvent>("OrderPlaced", e => eventHandler.Handle(e));
            config.Subscribe<FlakyEvent>("Flaky", e => eventHandler.Handle(e));

            _bus = _provider.GetRequiredService<IEventBus>();
            _bus.Subscribe(config);
            // Tests publish right away, so the constructor blocks, for up to 20 seconds, until the
            // bus reports a connection.
            WaitFor(() => _bus.IsConnected);
        }

        [Fact]
        public void Published_event_reaches_its_integration_event_handler_intact()
        {
            // From is set to something other than this bus's queue name, because events from the
            // own queue are skipped (see the second test).
            var sent = new OrderPlacedEvent { OrderId = Guid.NewGuid(), Number = "A-1", Amount = 12.5, From = "other" };

            _bus.Publish("OrderPlaced", JsonSerializer.Serialize(sent));

            WaitFor(() => OrderPlacedEventHandler.Received.Any(e => e.OrderId == sent.OrderId));
            var received = OrderPlacedEventHandler.Received.Single(e => e.OrderId == sent.OrderId);
            // EventId is not set here, so equality shows the value held by the sent object
            // survived serialization and was not replaced on receipt.
            Assert.Equal(sent.EventId, received.EventId);
            Assert.Equal("A-1", received.Number);
            Assert.Equal(12.5, received.Amount);
        }

        [Fact]
        public void Failed_event_is_delivered_again_and_own_events_are_skipped()
        {
            var flaky = new FlakyEvent { From = "other" };
            _bus.Publish("Flaky", JsonSerializer.Serialize(flaky));
            // A second call with this EventId can only happen if the bus delivers the event again
            // after the first call threw.
            WaitFor(() => FlakyEventHandler.Calls.Count(id => id == flaky.EventId) == 2);

            var own = new OrderPlacedEvent { OrderId = Guid.NewGuid(), From = _options.QueueName };
            var foreign = new OrderPlacedEvent { OrderId = Guid.NewGuid(), From = "other" };
            // The own event is published first. With StrictConsumeOrder, by the time the later
            // foreign event is handled the own one has been consumed, so its absence below means
            // it was skipped rather than still pending.
            _bus.Publish("OrderPlaced", JsonSerializer.Serialize(own));
            _bus.Publish("OrderPlaced", JsonSerializer.Serialize(foreign));

            WaitFor(() => OrderPlacedEventHandler.Received.Any(e => e.OrderId == foreign.OrderId));
            Assert.DoesNotContain(OrderPlacedEventHandler.Received, e => e.OrderId == own.OrderId);
        }

        [Fact]
        public void Unreadable_event_is_dropped_and_the_next_one_is_handled()
        {
            // The OrderId value cannot be parsed as a Guid, so deserializing this message fails.
            _bus.Publish("OrderPlaced", "{\"OrderId\":\"not a guid\"}");
            var good = new OrderPlacedEvent { OrderId = Guid.NewGuid(), From = "other" };
            _bus.Publish("OrderPlaced", JsonSerializer.Serialize(good));

            WaitFor(() => OrderPlacedEventHandler.Received.Any(e => e.OrderId == good.OrderId));
            _provider.Dispose(); // what the bus has not acked goes back to the queue
            using var connection = Connect();
            using var channel = connection.CreateModel();
            // Zero messages means the unreadable one was acknowledged and dropped rather than
            // requeued. QueueDeclarePassive only inspects the queue and fails if it does not
            // exist.
            Assert.Equal(0u, channel.QueueDeclarePassive(_options.QueueName).MessageCount);
        }

        public void Dispose()
        {
            // The bus is shut down first so its consumer is gone before the queue and exchange are
            // deleted.
            _provider.Dispose();
            using var connection = Connect();
            using var channel = connection.CreateModel();
            channel.QueueDelete(_options.QueueName);
            channel.ExchangeDelete(_options.ExchangeName);
        }

        /// <summary>
        /// A plain client connection outside the container, so checks and cleanup still work after
        /// the provider has been disposed.
        /// </summary>
        private RabbitMQ.Client.IConnection Connect() => new ConnectionFactory
        {
            HostName = _options.HostName, UserName = _options.UserName,
            Password = _options.Password, VirtualHost = _options.VirtualHost
        }.CreateConnection();

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms; once 20 seconds have passed, the Assert fails the test with
            // "timed out" instead of letting it hang.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(50);
            }
        }

        private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
    }
}
