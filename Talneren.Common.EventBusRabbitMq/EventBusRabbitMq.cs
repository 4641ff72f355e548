using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Talneren.Common.Events;

namespace Talneren.Common.EventBusRabbitMq
{
    /// <summary>
    /// Event bus over one RabbitMQ connection: a direct exchange routes each event by its name into
    /// one durable queue. All connection and channel state changes under _sync.
    /// </summary>
    public class EventBusRabbitMq : IEventBus, IDisposable
    {
        /// <summary>
        /// Case-insensitive, so the casing of incoming JSON properties does not have to match the
        /// event classes.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly ILogger<EventBusRabbitMq> _logger;
        private readonly object _sync = new object();
        private readonly Timer _reconnectTimer;
        private RabbitMqOptions _options;
        private RabbitMQ.Client.IConnection _connection;
        private IModel _publishChannel;
        private IModel _consumeChannel;
        private SubscriptionConfig _subscriptions;

        public EventBusRabbitMq(RabbitMqOptions options, ILogger<EventBusRabbitMq> logger)
        {
            _options = options;
            _logger = logger;
            // The first connect attempt runs at once on a pool thread, then every 5 seconds, so
            // the constructor never throws for a broker that is down.
            _reconnectTimer = new Timer(_ => TryConnect(), null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
        }

        public bool IsConnected => _connection?.IsOpen == true;

        public void Publish(string eventName, string body)
        {
            lock (_sync)
            {
                // Publish fails fast while disconnected instead of buffering; the timer restores
                // the connection.
                if (!IsConnected)
                    throw new InvalidOperationException("RabbitMQ is not connected");

                // The publish channel is created on first use and created again once it has
                // closed.
                if (_publishChannel == null || _publishChannel.IsClosed)
                {
                    _publishChannel = _connection.CreateModel();
                    // Confirm mode is required by WaitForConfirmsOrDie below.
                    _publishChannel.ConfirmSelect();
                }

                var properties = _publishChannel.CreateBasicProperties();
                // Persistent messages, together with the durable exchange and queue, keep events
                // across a broker restart.
                properties.Persistent = true;
                properties.ContentType = "application/json";
                _publishChannel.BasicPublish(_options.ExchangeName, eventName, properties, Encoding.UTF8.GetBytes(body));
                // Blocks up to 10 seconds for the broker's ack. A nack or timeout throws and
                // closes the channel, so the next Publish opens a new one.
                _publishChannel.WaitForConfirmsOrDie(TimeSpan.FromSeconds(10));
            }
        }

        public void Subscribe(SubscriptionConfig config)
        {
            lock (_sync)
            {
                // Only one SubscriptionConfig is kept, and a later call replaces it. While
                // disconnected, Connect starts consuming later.
                _subscriptions = config;
                if (IsConnected)
                    StartConsume();
            }
        }

        public void Reconnect(RabbitMqOptions options)
        {
            lock (_sync)
            {
                _options = options;
                // Closing first leaves no old connection or channels open. A Connect failure here
                // reaches the caller, and the timer keeps retrying.
                CloseConnection();
                Connect();
            }
        }

        public void Dispose()
        {
            // Stops further timer ticks before the connection is closed.
            _reconnectTimer.Dispose();
            lock (_sync)
            {
                CloseConnection();
            }
        }

        private void TryConnect()
        {
            // Skips this tick while Publish, Subscribe or Reconnect holds the lock, so timer
            // callbacks never queue up behind it; the next tick retries.
            if (!Monitor.TryEnter(_sync))
                return;

            try
            {
                if (!IsConnected)
                {
                    // Drops the dead connection's channels before a new connection is made.
                    CloseConnection();
                    Connect();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the next tick tries again.
                _logger?.LogWarning("RabbitMQ connection to {0} failed: {1}", _options.HostName, ex.Message);
            }
            finally
            {
                Monitor.Exit(_sync);
            }
        }

        private void Connect()
        {
            // Client recovery is off, so the 5-second timer is the only reconnect path. A null
            // user or password falls back to the library defaults, and an empty virtual host falls
            // back to "/".
            var factory = new ConnectionFactory
            {
                HostName = _options.HostName,
                UserName = _options.UserName ?? ConnectionFactory.DefaultUser,
                Password = _options.Password ?? ConnectionFactory.DefaultPass,
                VirtualHost = string.IsNullOrEmpty(_options.VirtualHost) ? "/" : _options.VirtualHost,
                AutomaticRecoveryEnabled = false
            };

            _connection = factory.CreateConnection();

            using (var channel = _connection.CreateModel())
            {
                // Declared on every connect so publishing works before any consumer exists.
                // Repeating the declaration with the same settings changes nothing.
                channel.ExchangeDeclare(_options.ExchangeName, ExchangeType.Direct, durable: true);
            }

            _logger?.LogInformation("RabbitMQ connected to {0}", _options.HostName);

            // Resumes consuming for subscriptions given before the connection came up.
            if (_subscriptions != null)
                StartConsume();
        }

        private void StartConsume()
        {
            // The previous consume channel is disposed so a second consumer is never left on the
            // queue.
            _consumeChannel?.Dispose();
            _consumeChannel = _connection.CreateModel();
            // StrictConsumeOrder allows only 1 unacknowledged message at a time; otherwise up to
            // 20.
            _consumeChannel.BasicQos(0, _options.StrictConsumeOrder ? (ushort)1 : (ushort)20, false);
            _consumeChannel.QueueDeclare(_options.QueueName, durable: true, exclusive: false, autoDelete: false);

            // One binding per distinct event name. When several subscriptions share a name, only
            // the first handles its messages (see OnMessage).
            foreach (var name in _subscriptions.Subscriptions.Select(s => s.Name).Distinct())
                _consumeChannel.QueueBind(_options.QueueName, _options.ExchangeName, name);

            // Captured so each message is acked on the channel that delivered it, because delivery
            // tags are valid only on their own channel.
            var channel = _consumeChannel;
            var consumer = new EventingBasicConsumer(channel);
            consumer.Received += (_, args) => OnMessage(channel, args);
            channel.BasicConsume(_options.QueueName, autoAck: false, consumer);
        }

        private void OnMessage(IModel channel, BasicDeliverEventArgs args)
        {
            // A routing key with no subscription leaves @event null, and the message is then acked
            // without handling.
            var subscription = _subscriptions.Subscriptions.FirstOrDefault(s => s.Name == args.RoutingKey);
            IntegrationEvent @event = null;

            try
            {
                if (subscription != null)
                    @event = (IntegrationEvent)JsonSerializer.Deserialize(Encoding.UTF8.GetString(args.Body.Span),
                        subscription.Handler.EventType, JsonOptions);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Event {0} can't be read and is dropped", args.RoutingKey);
                // An unreadable body is nacked without requeue so it is not redelivered endlessly.
                channel.BasicNack(args.DeliveryTag, false, false);
                return;
            }

            try
            {
                // Events whose From equals this queue name are acked without handling, so a
                // service skips the events it sent itself.
                if (@event != null && @event.From != _options.QueueName)
                    subscription.Handler.Handle(@event);

                channel.BasicAck(args.DeliveryTag, false);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Event {0} is not handled", args.RoutingKey);
                // A handler failure requeues the message. On a closed channel the broker
                // redelivers it anyway, since it was never acked.
                if (channel.IsOpen)
                    channel.BasicNack(args.DeliveryTag, false, true);
            }
        }

        /// <summary>
        /// Dispose errors are only logged. The fields are always cleared, so IsConnected turns
        /// false and the next connect starts fresh.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                _publishChannel?.Dispose();
                _consumeChannel?.Dispose();
                _connection?.Dispose();
            }
            catch (Exception ex)
            {
                _logger?.LogWarning("RabbitMQ close failed: {0}", ex.Message);
            }

            _publishChannel = null;
            _consumeChannel = null;
            _connection = null;
        }
    }
}
