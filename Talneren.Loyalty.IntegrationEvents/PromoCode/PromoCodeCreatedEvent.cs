/*
 * Carries a created promo code, its pool, and an optional owning contact and validity dates. Each
 * of these three is null when unset.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.PromoCode
{
    public class PromoCodeCreatedEvent : EntityIntegrationEvent
    {
        public Guid PromoCodeId { get; set; }
        public string Code { get; set; }
        public Guid PoolId { get; set; }
        public Guid? ContactId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? FinishDate { get; set; }
    }
}
