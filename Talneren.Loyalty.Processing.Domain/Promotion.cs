using System;
using System.Collections.Generic;

using Talneren.Loyalty.Processing.Domain.Benefits;

namespace Talneren.Loyalty.Processing.Domain;

/// <summary>
/// Promotion.
/// </summary>
public class Promotion : BaseEntity, IPromoNode
{
    /// <summary>
    /// Promo group the promotion belongs to.
    /// </summary>
    public PromoGroup Group { get; protected set; } = null!;

    /// <summary>
    /// Assigned directly by the constructor, Launch and UpdatePriority; none of them sets Group.
    /// </summary>
    public Guid GroupId { get; protected set; }

    /// <summary>
    /// Name of the promotion.
    /// </summary>
    public string Name { get; protected set; } = null!;

    /// <summary>
    /// Description of the promotion.
    /// </summary>
    public string Description { get; protected set; } = null!;

    /// <summary>
    /// Status of the promotion.
    /// </summary>
    public bool IsActive { get; protected set; }

    /// <summary>
    /// Duration of the promotion.
    /// </summary>
    public PromoValidityPeriod ValidityPeriod { get; protected set; } = null!;

    /// <summary>
    /// Priority of the promotion. The higher, the more priority.
    /// </summary>
    public int Priority { get; protected set; }

    /// <summary>
    /// Shops of the promotion.
    /// </summary>
    public IList<ShopInPromotion> Shops { get; protected set; } = null!;

    /// <summary>
    /// Shop segments of the promotion.
    /// </summary>
    public IList<ShopSegmentInPromotion> ShopSegments { get; protected set; } = null!;
    
    public IList<ContactSegmentInPromotion> ContactSegments { get; protected set; } = null!;
    
    /// <summary>
    /// Rewards of the promotion.
    /// </summary>
    public IList<PurchaseBenefit> Benefits { get; protected set; } = null!;

    /// <summary>
    /// PromoCodePool for promotion starting.
    /// </summary>
    public IList<PromoCodePoolInPromotion> PromoCodePools { get; protected set; } = null!;

    /// <summary>
    /// List of payment forms for promotion check.
    /// </summary>
    public IList<PaymentForm> PaymentForms { get; protected set; } = null!;

    public IList<DeliveryMethod> DeliveryMethods { get; protected set; } = null!;

    /// <summary>
    /// The lists are kept by reference, not copied, so the caller's later changes show here.
    /// </summary>
    public Promotion(
        Guid id,
        Guid groupId,
        string name,
        string description,
        PromoValidityPeriod validityPeriod,
        IList<ContactSegmentInPromotion> contactSegments,
        IList<ShopInPromotion> shops,
        IList<ShopSegmentInPromotion> shopSegments,
        int priority,
        IList<PurchaseBenefit> benefits,
        IList<PromoCodePoolInPromotion> promoCodePools,
        IList<PaymentForm> paymentForms,
        IList<DeliveryMethod> deliveryMethods)
    {
        Id = id;
        GroupId = groupId;
        Name = name;

        Description = description;

        ValidityPeriod = validityPeriod;

        ContactSegments = contactSegments;
        Shops = shops;
        ShopSegments = shopSegments;

        Priority = priority;

        Benefits = benefits;
        PromoCodePools = promoCodePools;

        // New promotions start active; only Stop clears the flag.
        IsActive = true;

        PaymentForms = paymentForms;
        DeliveryMethods = deliveryMethods;
    }

    /// <summary>
    /// Overwrites every setting except Id and sets IsActive, so it also restarts a stopped
    /// promotion.
    /// </summary>
    public void Launch(
        Guid groupId,
        string name,
        string description,
        PromoValidityPeriod validityPeriod,
        IList<ContactSegmentInPromotion> contactSegments,
        IList<ShopInPromotion> shops,
        IList<ShopSegmentInPromotion> shopSegments,
        int priority,
        IList<PurchaseBenefit> purchaseBenefits,
        IList<PromoCodePoolInPromotion> promoCodePools,
        IList<PaymentForm> paymentForms,
        IList<DeliveryMethod> deliveryMethods)
    {
        Name = name;
        GroupId = groupId;
        Description = description;
        ValidityPeriod = validityPeriod;
        Priority = priority;
        ContactSegments = contactSegments;
        Shops = shops;
        ShopSegments = shopSegments;

        Benefits = purchaseBenefits;

        PromoCodePools = promoCodePools;

        IsActive = true;

        PaymentForms = paymentForms;
        DeliveryMethods = deliveryMethods;
    }

    /// <summary>
    /// Only clears IsActive; all settings stay, so Launch can reactivate the promotion as it was.
    /// </summary>
    public void Stop() => IsActive = false;

    /// <summary>
    /// Replaces the benefit list with the passed instance, not a copy.
    /// </summary>
    public void SetBenefits(IList<PurchaseBenefit> benefits) => Benefits = benefits;

    /// <summary>
    /// Priority and group change together; a higher Priority ranks first.
    /// </summary>
    public void UpdatePriority(int priority, Guid groupId)
    {
        GroupId = groupId;
        Priority = priority;
    }

    protected Promotion()
    {
    }
}
