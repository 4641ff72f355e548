/*
 * Records bonus points a contact spent on a date, of a given bonus type, optionally against a
 * purchase.
 */
using System;

using Talneren.Loyalty.Processing.Domain.Exceptions;
using Talneren.Loyalty.Processing.Domain.Services;

namespace Talneren.Loyalty.Processing.Domain;
public class BonusExpense : BaseEntity
{
    public Contact Contact { get; protected set; } = null!;
    public double Amount { get; protected set; }
    public BonusType Type { get; protected set; } = null!;
	public Guid TypeId { get; protected set; }
	public DateTime Date { get; protected set; }
    public Purchase? Purchase { get; protected set; }

    public BonusExpense(Contact contact, Money amount, DateTime date, BonusType type, Purchase purchase)
    {
        // Creates a fresh identifier; use the other overload when the id is already known.
        Id = Guid.NewGuid();
        Contact = contact;
        // The amount is stored as given, without the rounding up that BonusCharge applies.
        Amount = (double)amount;
        Date = date;
        Type = type;
        TypeId = type.Id;
        Purchase = purchase;
    }

    public BonusExpense(Guid id, Contact contact, Money amount, DateTime date, BonusType type, Purchase? purchase = null)
	{
		Id = id;
		Contact = contact;
		Amount = (double)amount;
        Date = date;
        Type = type;
		TypeId = type.Id;
        Purchase = purchase;
    }
	protected BonusExpense() { }

	/// <summary>
	/// Changes only the reference, because no separate contact id is stored here.
	/// </summary>
	public void UpdateContact(Contact contact)
	{
		Contact = contact;
	}
}
