/*
 * Records bonus credited to a contact: an amount of one bonus type, valid from StartDate to
 * FinishDate, optionally linked to a purchase and a promotion. Every value is set in a
 * constructor, and afterwards only the Contact reference can be replaced, through UpdateContact.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class BonusCharge : BaseEntity
    {
        public Contact Contact { get; protected set; }

        public Guid ContactId { get; protected set; }

        public double Amount { get; protected set; }

        public BonusType Type { get; protected set; }

        public Guid TypeId { get; protected set; }

        public DateTime StartDate { get; protected set; }

        public DateTime FinishDate { get; protected set; }

        public Purchase Purchase { get; protected set; }

        public Promotion Promotion { get; protected set; }

        /// <summary>
        /// Copies contact.Id and type.Id into ContactId and TypeId, so neither argument may be
        /// null.
        /// </summary>
        public BonusCharge(Guid id, Contact contact, double amount, DateTime startDate, DateTime finishDate, BonusType type, Purchase purchase, Promotion promotion)
        {
            Id = id;
            Contact = contact;
            ContactId = contact.Id;
            Amount = amount;
            Type = type;
            TypeId = type.Id;
            StartDate = startDate;
            FinishDate = finishDate;
            Purchase = purchase;
            Promotion = promotion;
        }

        /// <summary>
        /// Leaves Purchase and Promotion null, for charges that have neither.
        /// </summary>
        public BonusCharge(Guid id, Contact contact, double amount, DateTime startDate, DateTime finishDate, BonusType type)
        {
            Id = id;
            Contact = contact;
            ContactId = contact.Id;
            Amount = amount;
            Type = type;
            TypeId = type.Id;
            StartDate = startDate;
            FinishDate = finishDate;
        }

        public void UpdateContact(Contact contact)
        {
            Contact = contact;
        }

        protected BonusCharge() { }
    }
}
