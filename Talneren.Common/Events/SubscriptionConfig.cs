/*
 * Builds the subscription list handed to IEventBus.Subscribe: each entry pairs an event name with
 * a Handler<T> that casts the incoming object to T and calls the given action.
 */
using System;
using System.Collections.Generic;
using Talneren.Common.EventBusRabbitMq;

namespace Talneren.Common.Events
{
    public class SubscriptionConfig
    {
        public List<Subscription> Subscriptions { get; } = new List<Subscription>();

        public void Subscribe<T>(string eventName, Action<T> handler) where T : IntegrationEvent
        {
            Subscriptions.Add(new Subscription(eventName, new Handler<T>(handler)));
        }
    }
}
