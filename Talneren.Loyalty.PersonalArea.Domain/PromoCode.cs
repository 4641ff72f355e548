/*
 * A promo code string, optionally tied to a pool, a contact and a validity window given by
 * StartDate and FinishDate. IsUsed starts false and changes only through Use and CancelUse, which
 * set it without checking its current value, so repeated calls leave the same result.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class PromoCode : BaseEntity
    {
        public string Code { get; set; }

        public PromoCodePool Pool { get; set; }

        public Guid? PoolId { get; set; }

        public Contact Contact { get; set; }

        public Guid? ContactId { get; set; }

        public bool IsUsed { get; protected set; }

        public DateTime? StartDate { get; set; }

        public DateTime? FinishDate { get; set; }

        public PromoCode(Guid id, string code, PromoCodePool pool, Contact contact, DateTime? startDate, DateTime? finishDate)
        {
            Id = id;
            Code = code;
            Pool = pool;
            Contact = contact;
            StartDate = startDate;
            FinishDate = finishDate;
        }

        public void Use()
        {
            IsUsed = true;
        }

        public void CancelUse()
        {
            IsUsed = false;
        }

        public void UpdateContact(Contact contact)
        {
            Contact = contact;
        }

        protected PromoCode() { }
    }
}
