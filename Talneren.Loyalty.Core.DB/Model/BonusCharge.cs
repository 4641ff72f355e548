/*
 * Records bonuses credited to a contact for the span from StartDate to FinishDate, optionally tied
 * to the purchase or promotion that produced them. Four constructors pair a Money or double amount
 * with or without the purchase and promotion links. Each one copies the contact's and the type's
 * Ids into the foreign-key fields, so a null contact or type throws NullReferenceException.
 */
using System;
using Talneren.Loyalty.Core.DB.Structs;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    public class BonusCharge : BaseEntity
    {
        /// <summary> Contact - Owner of the bonuses </summary>
        public Contact Contact { get; protected set; }

        /// <summary>
        /// Filled from contact.Id at construction so the key is available on its own alongside the
        /// Contact reference.
        /// </summary>
        public Guid ContactId { get; protected set; }

        /// <summary> The number of credited bonuses </summary>
        public double Amount { get; protected set; }

        /// <summary> Bonus type </summary>
        public BonusType Type { get; protected set; }

        public Guid TypeId { get; protected set; }

        /// <summary> The date of accrual of bonuses </summary>
        public DateTime StartDate { get; protected set; }

        /// <summary> Bonus accrued on </summary>
        public DateTime FinishDate { get; protected set; }

        /// <summary> Purchase where bonuses were credited </summary>
        public Purchase Purchase { get; protected set; }

        /// <summary> Promotion where bonuses were credited </summary>
        public Promotion Promotion { get; protected set; }

        public BonusCharge(Guid id, Contact contact, Money amount, DateTime startDate, DateTime finishDate, BonusType type, Purchase purchase, Promotion promotion)
        {
            Id = id;
            Contact = contact;
            ContactId = contact.Id;
            // Money's explicit conversion returns its stored value, already rounded to two
            // decimals with banker's rounding, e.g. Money.FromDouble(0.125) converts to 0.12.
            Amount = (double) amount;
            StartDate = startDate;
            FinishDate = finishDate;
            Type = type;
            TypeId = type.Id;
            Purchase = purchase;
            Promotion = promotion;
        }

        /// <summary>
        /// Without purchase or promotion, those properties keep their default null.
        /// </summary>
        public BonusCharge(Guid id, Contact contact, Money amount, DateTime startDate, DateTime finishDate, BonusType type)
        {
            Id = id;
            Contact = contact;
            ContactId = contact.Id;
            Amount = (double) amount;
            StartDate = startDate;
            FinishDate = finishDate;
            Type = type;
            TypeId = type.Id;
        }

        /// <summary>
        /// The double overloads store the amount exactly as passed, with no two-decimal rounding.
        /// </summary>
        public BonusCharge(Guid id, Contact contact, double amount, DateTime startDate, DateTime finishDate, BonusType type, Purchase purchase, Promotion promotion)
        {
            Id = id;
            Contact = contact;
            ContactId = contact.Id;
            Amount = amount;
            StartDate = startDate;
            FinishDate = finishDate;
            Type = type;
            TypeId = type.Id;
            Purchase = purchase;
            Promotion = promotion;
        }

        public BonusCharge(Guid id, Contact contact, double amount, DateTime startDate, DateTime finishDate, BonusType type)
        {
            Id = id;
            Contact = contact;
            ContactId = contact.Id;
            Amount = amount;
            StartDate = startDate;
            FinishDate = finishDate;
            Type = type;
            TypeId = type.Id;
        }

        protected BonusCharge()
        {
        }

        /// <summary>
        /// Replaces only the navigation reference; ContactId keeps the value set at construction.
        /// </summary>
        public void UpdateContact(Contact contact) => Contact = contact;

        /// <summary>
        /// Orders charges by Amount only; double.CompareTo places NaN before every number.
        /// </summary>
        public int CompareTo(BonusCharge otherBonusCharge) => Amount.CompareTo(otherBonusCharge.Amount);
    }
}
