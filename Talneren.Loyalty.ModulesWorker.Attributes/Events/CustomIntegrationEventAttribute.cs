/*
 * Attribute carrying an event name string; only the constructor sets it, and the getter-only
 * property exposes it.
 */
using System;

namespace Talneren.Loyalty.ModulesWorker.Attributes.Events
{
    public class CustomIntegrationEventAttribute : Attribute
    {
        private string _eventName;

        public CustomIntegrationEventAttribute(string eventName)
        {
            _eventName = eventName;
        }

        public string EventName { get => _eventName; }
    }
}
