/*
 * Carries a new bonus type's identifier, its code and whether it allows refunds.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.BonusType
{
    public class BonusTypeCreatedEvent : EntityIntegrationEvent
    {
        public Guid BonusTypeId { get; set; }

        public string Code { get; set; }

        public bool AllowRefunds { get; set; }
    }
}
