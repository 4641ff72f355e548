/*
 * A named pool of promo codes with the flags CanUseManyTimes, IsLimitValidity and IsReferral. Name
 * and CanUseManyTimes change only through Update, which also sets IsLimitValidity; IsReferral is
 * set directly and the constructor leaves it false.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class PromoCodePool : BaseEntity
    {
        public string Name { get; protected set; }

        public bool CanUseManyTimes { get; protected set; }

        public bool IsLimitValidity { get; set; }

        public bool IsReferral { get; set; }

        public PromoCodePool(Guid id, string name, bool canUseManyTimes, bool isLimitValidity)
        {
            Id = id;
            Name = name;
            CanUseManyTimes = canUseManyTimes;
            IsLimitValidity = isLimitValidity;
        }

        public void Update(string name, bool canUseManyTimes, bool isLimitValidity)
        {
            Name = name;
            CanUseManyTimes = canUseManyTimes;
            IsLimitValidity = isLimitValidity;
        }

        protected PromoCodePool() { }
    }
}
