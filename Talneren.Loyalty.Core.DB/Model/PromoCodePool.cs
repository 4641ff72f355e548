/*
 * Holds the flags of a pool of promotional codes: whether codes can be used many times, whether
 * their validity is limited, and the IsReferral flag.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Pool of Promotional Codes
    ///
    /// See PromoCode.CanUseManyTimes
    /// </summary>
    public class PromoCodePool : BaseEntity
    {
        /// <summary>
        /// No constructor sets Name, so it stays null unless a subclass assigns it.
        /// </summary>
        public string Name { get; protected set; }

        public bool CanUseManyTimes { get; set; }

        public bool IsLimitValidity { get; set; }

        public bool IsReferral { get; set; }

        /// <summary>
        /// Leaves IsReferral false.
        /// </summary>
        public PromoCodePool(Guid id, bool canUseManyTimes, bool isLimitValidity)
        {
            Id = id;
            CanUseManyTimes = canUseManyTimes;
            IsLimitValidity = isLimitValidity;
        }

        public PromoCodePool(Guid id, bool canUseManyTimes, bool isLimitValidity, bool isReferral)
        {
            Id = id;
            CanUseManyTimes = canUseManyTimes;
            IsLimitValidity = isLimitValidity;
            IsReferral = isReferral;
        }

        protected PromoCodePool()
        {
        }
    }
}
