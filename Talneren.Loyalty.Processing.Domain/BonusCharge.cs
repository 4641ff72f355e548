/*
 * Records bonus points credited to a contact for a date range and of a bonus type, optionally tied
 * to a purchase and a promotion; charges are ordered by amount.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class BonusCharge : BaseEntity, IComparable<BonusCharge>
{
    public Contact Contact { get; protected set; } = null!;
    public double Amount { get; protected set; }
    public BonusType? Type { get; protected set; }
    public Guid TypeId { get; protected set; }
    public DateTime StartDate { get; protected set; }
    public DateTime FinishDate { get; protected set; }
    public Purchase? Purchase { get; protected set; }
    public Promotion? Promotion { get; protected set; }
    public Guid ContactId { get; protected set; }

    public BonusCharge(Guid id, Contact contact, Money amount, DateTime startDate, DateTime finishDate, BonusType type, Purchase purchase, Promotion? promotion)
    {
        Id = id;
        Contact = contact;
        ContactId = contact.Id;
        // Rounds the amount up to a whole number, so 10.2 becomes 11 and -10.7 becomes -10.
        Amount = Math.Ceiling((double)amount);
        StartDate = startDate;
        FinishDate = finishDate;
        Type = type;
        TypeId = type.Id;
        Purchase = purchase;
        Promotion = promotion;
    }

    /// <summary>
    /// This overload is for charges not tied to a purchase, so Purchase and Promotion stay null.
    /// </summary>
    public BonusCharge(Guid id, Contact contact, Money amount, DateTime startDate, DateTime finishDate, BonusType type)
    {
        Id = id;
        Contact = contact;
        ContactId = contact.Id;
        Amount = Math.Ceiling((double)amount);
        StartDate = startDate;
        FinishDate = finishDate;
        Type = type;
        TypeId = type.Id;
    }

    protected BonusCharge() {}

    public void UpdateContact(Contact contact)
    {
        Contact = contact;
    }

    /// <summary>
    /// Compares by Amount only, so two charges with equal amounts compare as equal; a null argument
    /// throws NullReferenceException.
    /// </summary>
    public int CompareTo(BonusCharge? otherBonusCharge)
    {
        return Amount.CompareTo(otherBonusCharge!.Amount);
    }
}
