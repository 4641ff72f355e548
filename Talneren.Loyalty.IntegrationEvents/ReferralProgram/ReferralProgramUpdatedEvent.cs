/*
 * Carries an updated referral program: name, date range, pool, status id, and PromotionFrom and
 * PromotionTo lists. The dates are not nullable, so an unset date is DateTime's default.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.ReferralProgram
{
    public class ReferralProgramUpdatedEvent : EntityIntegrationEvent
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public Guid ReferralPoolPromoId { get; set; }
        public Guid StatusId { get; set; }
        public ReferralProgramPromotionDto[] PromotionFrom { get; set; }
        public ReferralProgramPromotionDto[] PromotionTo { get; set; }
    }
}
