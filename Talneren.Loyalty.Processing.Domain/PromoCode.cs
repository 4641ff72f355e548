using Talneren.Loyalty.Processing.Domain.Exceptions;
using System;

namespace Talneren.Loyalty.Processing.Domain;

/// <summary>
/// Промокод.
/// </summary>
public class PromoCode : BaseEntity
{
    /// <summary>
    /// Пул промокодов к которому относится промокод.
    /// </summary>
    public PromoCodePool Pool { get; set; } = null!;

    /// <summary>
    /// Copied from pool.Id at construction.
    /// </summary>
    public Guid PoolId { get; protected set; }

    /// <summary>
    /// Значение промокода.
    /// </summary>
    public string Code { get; set; } = null!;

    /// <summary>
    /// Контакт которому принадлежит промокод.
    /// </summary>
    public Contact Contact { get; set; } = null!;

    /// <summary>
    /// Флаг использования промокода.
    /// </summary>
    public bool IsUsed { get; protected set; }

    /// <summary>
    /// Дата начала действия промокода.
    /// </summary>
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// Дата окончания действия промокода.
    /// </summary>
    public DateTime? FinishDate { get; set; }

    /// <summary>
    /// IsUsed starts false; StartDate and FinishDate may be null for open-ended codes.
    /// </summary>
    public PromoCode(Guid id, string code, PromoCodePool pool, Contact contact, DateTime? startDate, DateTime? finishDate)
    {
        Id = id;
        Code = code;
        Pool = pool;
        PoolId = pool.Id;
        Contact = contact;
        StartDate = startDate;
        FinishDate = finishDate;
    }

    /// <summary>
    /// Only sets IsUsed; Pool.CanUseManyTimes is not checked in this class.
    /// </summary>
    public void Use()
    {
        IsUsed = true;
    }

    /// <summary>
    /// Reverses Use by clearing IsUsed, with no check of the current value.
    /// </summary>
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
