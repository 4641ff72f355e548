using System;

// SubscriptionConfig (Talneren.Common.Events) holds these, and IEventBus takes SubscriptionConfig,
// so they live in this assembly under the bus's namespace, where BpmOnline's Startup imports them.
namespace Talneren.Common.EventBusRabbitMq
{
    public interface IHandler
    {
        Type EventType { get; }

        void Handle(object @event);
    }

    public class Handler<T> : IHandler
    {
        private readonly Action<T> _action;

        public Handler(Action<T> action)
        {
            _action = action;
        }

        public Type EventType => typeof(T);

        public void Handle(object @event) => _action((T)@event);
    }

    public class Subscription
    {
        public Subscription(string name, IHandler handler)
        {
            Name = name;
            Handler = handler;
        }

        public string Name { get; }

        public IHandler Handler { get; }
    }
}
