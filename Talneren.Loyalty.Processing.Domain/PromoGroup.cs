/*
 * A node in a tree of promotion groups. Each group has a parent id, a priority, rules for
 * combining bonuses and discounts, an exclusion mode and an optional cap on the discount. Its
 * child nodes, groups or promotions, go through IPromoNode. A shared static Root sits at the top
 * with no parent, priority 0, summing rules and no cap. The three constructors cover full,
 * discount-only and bonus-only setups and fill in the rules they leave out with defaults, while
 * Update rewrites every setting except the id.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain;

/// <summary>
/// PromoGroup.
/// </summary>
public class PromoGroup : BaseEntity, IPromoNode
{
    /// <summary>
    /// The promo group root.
    /// </summary>
    public static readonly PromoGroup Root =
        new(new Guid("9B44380D-DAB2-4E5B-A3C7-9F5CF9D9BEE8"), "Root", null, 0, BonusRule.Sum, DiscountRule.Sum, ExcludeRuleType.ByProduct, false, 0);

    /// <summary>
    /// Name of the group.
    /// </summary>
    public string Name { get; protected set; } = null!;

    /// <summary>
    /// No constructor sets this navigation property; they set only ParentGroupId.
    /// </summary>
    public PromoGroup ParentGroup { get; protected set; } = null!;

    /// <summary>
    /// Null for a top-level group such as Root.
    /// </summary>
    public Guid? ParentGroupId { get; protected set; }

    /// <summary>
    /// Priority of the group. The higher, the more priority.
    /// </summary>
    public int Priority { get; protected set; }

    /// <summary>
    /// Rule for bonus awarding.
    /// </summary>
    public BonusRule BonusRule { get; protected set; }

    /// <summary>
    /// Rule for discounting.
    /// </summary>
    public DiscountRule DiscountRule { get; protected set; }

    /// <summary>
    /// The exclusion mode used with the discount rule; Root uses ByProduct and the bonus-only
    /// constructor sets OnPurchase.
    /// </summary>
    public ExcludeRuleType DiscountRuleExcludedType { get; protected set; }

    /// <summary>
    /// Marks if discount should be limited with max discount value.
    /// </summary>
    public bool UseMaxDiscount { get; protected set; }

    /// <summary>
    /// Discount limit.
    /// </summary>
    public int MaxDiscountAmount { get; protected set; }

    /// <summary>
    /// promotions in the group.
    /// </summary>
    public IList<Promotion> Promotions { get; }

    /// <summary>
    /// Starts empty, and nothing in this class adds to it; it is kept apart from the Promotions
    /// list.
    /// </summary>
    public List<IPromoNode> Nodes { get; set; } = new();

    public PromoGroup(
        Guid id,
        string name,
        Guid? parentGroupId,
        int priority,
        BonusRule bonusRule,
        DiscountRule discountRule,
        ExcludeRuleType discountRuleExcludedType,
        bool useMaxDiscount,
        int maxDiscountAmount)
    {
        Id = id;
        Name = name;
        ParentGroupId = parentGroupId;
        Priority = priority;
        BonusRule = bonusRule;
        DiscountRule = discountRule;
        DiscountRuleExcludedType = discountRuleExcludedType;

        UseMaxDiscount = useMaxDiscount;
        MaxDiscountAmount = maxDiscountAmount;

        // A capacity of four only sizes the list in advance, and the list starts empty.
        Promotions = new List<Promotion>(4);
    }

    public PromoGroup(
        Guid id,
        string name,
        Guid? parentGroupId,
        int priority,
        DiscountRule discountRule,
        ExcludeRuleType discountRuleExcludedType,
        bool useMaxDiscount,
        int maxDiscountAmount)
    {
        Id = id;
        Name = name;
        ParentGroupId = parentGroupId;
        Priority = priority;
        // When only discount settings are given, bonuses default to Sum.
        BonusRule = BonusRule.Sum;
        DiscountRule = discountRule;
        DiscountRuleExcludedType = discountRuleExcludedType;

        UseMaxDiscount = useMaxDiscount;
        MaxDiscountAmount = maxDiscountAmount;

        Promotions = new List<Promotion>(4);
    }

    public PromoGroup(
        Guid id,
        string name,
        Guid? parentGroupId,
        int priority,
        BonusRule bonusRule)
    {
        Id = id;
        Name = name;
        ParentGroupId = parentGroupId;
        Priority = priority;
        BonusRule = bonusRule;
        DiscountRule = DiscountRule.Sum;

        // Bonus-only groups default to summed discounts with the OnPurchase exclusion.
        DiscountRuleExcludedType = ExcludeRuleType.OnPurchase;

        // Without a cap, MaxDiscountAmount keeps its default of 0.
        UseMaxDiscount = false;

        Promotions = new List<Promotion>(4);
    }

    /// <summary>
    /// Creates Promotions even here, so the list is never null when the other fields are left
    /// unset.
    /// </summary>
    protected PromoGroup()
    {
        Promotions = new List<Promotion>(4);
    }

    /// <summary>
    /// Overwrites every setting at once and leaves Promotions and Nodes as they are; re-parenting a
    /// group changes only ParentGroupId, not ParentGroup.
    /// </summary>
    public void Update(
        string name,
        Guid? parentGroupId,
        int priority,
        BonusRule bonusRule,
        DiscountRule discountRule,
        ExcludeRuleType discountRuleExcludedType,
        bool useMaxDiscount,
        int maxDiscountAmount)
    {
        Name = name;
        ParentGroupId = parentGroupId;
        Priority = priority;
        BonusRule = bonusRule;
        DiscountRule = discountRule;
        DiscountRuleExcludedType = discountRuleExcludedType;

        UseMaxDiscount = useMaxDiscount;
        MaxDiscountAmount = maxDiscountAmount;
    }
}
