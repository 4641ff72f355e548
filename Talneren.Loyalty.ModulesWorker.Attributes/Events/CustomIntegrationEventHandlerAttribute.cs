/*
 * Attribute holding an event handler name, set only by its constructor and read back unchanged.
 */
using System;

namespace Talneren.Loyalty.ModulesWorker.Attributes.Events
{
    public class CustomIntegrationEventHandlerAttribute : Attribute
    {
        private string _eventHandlerName;

        /// <summary>
        /// The name is stored exactly as passed, with no null or empty check.
        /// </summary>
        public CustomIntegrationEventHandlerAttribute(string eventHandlerName)
        {
            _eventHandlerName = eventHandlerName;
        }

        public string EventHandlerName { get => _eventHandlerName; }
    }
}
