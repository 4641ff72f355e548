/*
 * Carries the identifier and new value of an updated black-list entry.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.BlackList
{
    public class BlackListItemUpdatedEvent : EntityIntegrationEvent
    {
        public Guid Id { get; set; }

        public string Value { get; set; }
    }
}
