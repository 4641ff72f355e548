/*
 * A promotion with a name, description and the list of promo code pools attached to it. Update
 * replaces all three at once; the list is stored as the passed reference, so later changes the
 * caller makes to that list show up here.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Promotion : BaseEntity
    {
        public string Name { get; protected set; }

        public string Description { get; protected set; }

        public IList<PromoCodePoolInPromotion> PromoCodePools { get; protected set; }

        public Promotion(Guid id, string name, string description, IList<PromoCodePoolInPromotion> promoCodePools)
        {
            Id = id;
            Name = name;
            Description = description;
            PromoCodePools = promoCodePools;
        }

        public void Update(string name, string description, IList<PromoCodePoolInPromotion> promoCodePools)
        {
            Name = name;
            Description = description;
            PromoCodePools = promoCodePools;
        }

        protected Promotion() { }
    }
}
