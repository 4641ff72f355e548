/*
 * Promo lifecycle messages: launched, updated, stopped and deleted events, plus the
 * validity-period and benefit DTOs a launch carries. PromoLaunchedEvent holds the full promo
 * definition. PromoUpdatedEvent carries only group and priority, and PromoStoppedEvent only the
 * promo id.
 */
using Talneren.Loyalty.IntegrationEvents.Promo;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public class PromoDeletedEvent : EntityIntegrationEvent
    {
    }

    public class PromoLaunchedEvent : EntityIntegrationEvent
    {
        public Guid PromoId { get; set; }
        public Guid PromoGroupId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public PromoValidityPeriodDto ValidityPeriod { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Where and to whom the promo applies, given as id arrays of shops, shop segments and
        /// contact segments.
        /// </summary>
        public Guid[] Shops { get; set; }
        public Guid[] ShopSegments { get; set; }
        public Guid[] ContactSegments { get; set; }
        public PurchaseBenefitDto[] Benefits { get; set; }
        public Guid[] PromoCodePools { get; set; }
        /// <summary>
        /// These two use IList rather than arrays like the fields above.
        /// </summary>
        public IList<PaymentForm> PaymentForms { get; set; }
        public IList<DeliveryMethod> DeliveryMethods { get; set; }
    }

    public class PromoStoppedEvent : EntityIntegrationEvent
    {
        public Guid PromoId { get; set; }
    }

    public class PromoUpdatedEvent : EntityIntegrationEvent
    {
        public Guid PromoGroupId { get; set; }
        public int Priority { get; set; }
    }

    public class PromoValidityPeriodDto
    {
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }

        /// <summary>
        /// Nullable time-of-day bounds, so a period may give only dates and leave StartTime and
        /// FinishTime null.
        /// </summary>
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? FinishTime { get; set; }

        /// <summary>
        /// Uses the System DayOfWeek enum, whose values run from Sunday to Saturday.
        /// </summary>
        public DayOfWeek[] DayOfWeeks { get; set; }
    }

    /// <summary>
    /// One benefit of a promo. Type is its BenefitType, and each kind of benefit has its own
    /// property, reached through its sub-namespace.
    /// </summary>
    public class PurchaseBenefitDto
    {
        public BenefitType Type { get; set; }
     
        public DiscountBenefit.DiscountDto Discount { get; set; }
        public ChargeBonusBenefit.ChargeBonusDto ChargeBonus { get; set; }
        public AllowBonusPaymentBenefit.AllowBonusPaymentDto AllowBonusPayment { get; set; }
        public FixedPriceBenefit.FixedPriceDto FixedPrice { get; set; }

        /// <summary>
        /// Conditions attached to this single benefit, held as an array.
        /// </summary>
        public Conditions.BenefitConditionDto[] BenefitConditions { get; set; }
    }
}
