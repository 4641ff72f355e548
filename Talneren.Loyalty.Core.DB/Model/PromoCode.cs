using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Promotional Code
    ///
    /// If CanUseManyTimes is false, then only one Promotion can receive the promotional code.
    ///
    /// There are other similar limitations on CanUseManyTimes for Promotion and PromoCodePool
    /// </summary>
    public class PromoCode : BaseEntity
    {
        public PromoCodePool Pool { get; set; }

        /// <summary>
        /// Copied from pool.Id at construction. Assigning Pool later does not update it.
        /// </summary>
        public Guid PoolId { get; protected set; }

        public string Code { get; set; }

        public Contact? Contact { get; set; }

        /// <summary>
        /// The constructor does not set this, so new codes start unused.
        /// </summary>
        public bool IsUsed { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? FinishDate { get; set; }


        /// <summary>
        /// contact may be null for codes not tied to a contact.
        /// </summary>
        public PromoCode(Guid id, string code, PromoCodePool pool, Contact? contact, DateTime? startDate, DateTime? finishDate)
        {
            Id = id;
            Code = code;
            Pool = pool;
            PoolId = pool.Id;
            Contact = contact;
            StartDate = startDate;
            FinishDate = finishDate;
        }

        protected PromoCode()
        {
        }
    }
}
