/*
 * Carries only the identifier of a black-list entry that was deleted.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.BlackList
{
    public class BlackListItemDeletedEvent : EntityIntegrationEvent
    {
        public Guid Id { get; set; }
    }
}
