/*
 * Promo group lifecycle events. Created and updated carry the same fields: name, optional parent,
 * priority, bonus and discount rules, and a maximum-discount setting. Deleted carries only the
 * inherited RecordId.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.PromoGroup
{
    public class PromoGroupCreatedEvent: EntityIntegrationEvent
    {
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a top-level group leaves the parent null.
        /// </summary>
        public Guid? ParentGroupId { get; set; }
        public int Priority { get; set; }
        public BonusRule BonusRule { get; set; }
        public DiscountRule DiscountRule { get; set; }
        public ExcludeRuleType DiscountRuleExcludedType { get; set; }
        /// <summary>
        /// MaxDiscountAmount is a whole number sent next to the UseMaxDiscount flag.
        /// </summary>
        public bool UseMaxDiscount { get; set; }
        public int MaxDiscountAmount { get; set; }
    }

    public class PromoGroupDeletedEvent: EntityIntegrationEvent
    {
    }

    public class PromoGroupUpdatedEvent : EntityIntegrationEvent
    {
        public string Name { get; set; }
        public Guid? ParentGroupId { get; set; }
        public int Priority { get; set; }
        public BonusRule BonusRule { get; set; }
        public DiscountRule DiscountRule { get; set; }
        public ExcludeRuleType DiscountRuleExcludedType { get; set; }
        public bool UseMaxDiscount { get; set; }
        public int MaxDiscountAmount { get; set; }
    }
}
