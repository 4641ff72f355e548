/*
 * Records bonus spent by a contact: an amount of one bonus type on a date, tied to a purchase.
 * Values are fixed at construction except the contact, which UpdateContact replaces.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class BonusExpense : BaseEntity
    {
        public Contact Contact { get; protected set; }

        public double Amount { get; protected set; }

        public BonusType Type { get; protected set; }

        public Guid TypeId { get; protected set; }

        public DateTime Date { get; protected set; }

        public Purchase Purchase { get; protected set; }

        /// <summary>
        /// Generates a fresh Id; the overload below keeps an existing one. Both read type.Id, so
        /// type must not be null.
        /// </summary>
        public BonusExpense(Contact contact, double amount, DateTime date, BonusType type, Purchase purchase)
        {
            Id = Guid.NewGuid();
            Contact = contact;
            Amount = amount;
            Date = date;
            Type = type;
            TypeId = type.Id;
            Purchase = purchase;
        }
        public BonusExpense(Guid id, Contact contact, double amount, DateTime date, BonusType type, Purchase purchase)
        {
            Id = id;
            Contact = contact;
            Amount = amount;
            Date = date;
            Type = type;
            TypeId = type.Id;
            Purchase = purchase;
        }

        public void UpdateContact(Contact contact)
        {
            Contact = contact;
        }

        protected BonusExpense() { }
    }
}
