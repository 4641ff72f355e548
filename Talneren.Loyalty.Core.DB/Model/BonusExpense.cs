/*
 * Records bonuses debited from a contact on a given date, optionally linked to the purchase they
 * paid for. Constructors accept the amount as Money or double, and either generate a new Guid or
 * take the caller's Id. Each copies the bonus type's Id into TypeId, so a null type throws
 * NullReferenceException.
 */
using System;
using Talneren.Loyalty.Core.DB.Structs;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    public class BonusExpense : BaseEntity
    {
        public Contact Contact { get; set; }

        /// <summary> Number of debited bonuses </summary>
        public double Amount { get; protected set; }

        public BonusType? Type { get; protected set; }

        public Guid TypeId { get; protected set; }

        /// <summary> The date the bonuses are debited </summary>
        public DateTime Date { get; protected set; }

        /// <summary> The purchase where the bonuses are debited </summary>
        public Purchase? Purchase { get; protected set; }

        /// <summary>
        /// Generates a fresh Id; here purchase is a required argument, while the Id-taking
        /// overloads default it to null.
        /// </summary>
        public BonusExpense(Contact contact, Money amount, DateTime date, BonusType type, Purchase purchase)
        {
            Id = Guid.NewGuid();
            Contact = contact;
            // Money converts to its value already rounded to two decimals with banker's rounding,
            // e.g. 0.125 becomes 0.12; the double overloads store the amount as passed.
            Amount = (double) amount;
            Date = date;
            Type = type;
            TypeId = type.Id;
            Purchase = purchase;
        }

        public BonusExpense(Guid id, Contact contact, Money amount, DateTime date, BonusType type, Purchase? purchase = null)
        {
            Id = id;
            Contact = contact;
            Amount = (double) amount;
            Date = date;
            Type = type;
            TypeId = type.Id;
            Purchase = purchase;
        }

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

        public BonusExpense(Guid id, Contact contact, double amount, DateTime date, BonusType type, Purchase? purchase = null)
        {
            Id = id;
            Contact = contact;
            Amount = amount;
            Date = date;
            Type = type;
            TypeId = type.Id;
            Purchase = purchase;
        }

        protected BonusExpense()
        {
        }
    }
}
