using System;
using System.Collections.Generic;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Interfaces;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Групп бонусных акций.
    /// Акции в группе "исключают" друг друга.
    /// Группа может быть вложена в другую группу.
    /// </summary>
    public class PromoGroup : BaseEntity, IPromoNode
    {
        /// <summary>
        /// Название группы
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Родительская группа
        /// </summary>
        public PromoGroup? ParentGroup { get; set; }

        /// <summary>
        /// Id родительской группы
        /// </summary>
        public Guid? ParentGroupId { get; set; }

        /// <summary>
        /// Приоритет группы. Влияет на порядок выполнения
        /// Чем выше приоритет, тем раньше выполняется группа.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Правила начисления бонусов
        /// </summary>
        public BonusRule BonusRule { get; set; }

        /// <summary>
        /// Правилo предоставления скидки
        /// </summary>
        public DiscountRule DiscountRule { get; set; }

        /// <summary>
        /// Типы запрещённых промо-элементов, которым будет запрещено добавление скидки/акции
        /// </summary>
        public ExcludeRuleType DiscountRuleExcludedType { get; set; }

        /// <summary>
        /// Признак необходимости применения максимальной скидки.
        /// Если false, то применится последняя по приоритету.
        /// </summary>
        public bool UseMaxDiscount { get; set; }

        /// <summary>
        /// Признак, что в группе одновременно может работать только одна акция.
        /// Из акций с одинаковым приоритетом будет выбрана первая найденная.
        /// </summary>
        public int MaxDiscountAmount { get; set; }

        /// <summary>
        /// Created in the constructor with capacity 4. Being get-only, the list reference cannot be
        /// swapped, only its contents changed.
        /// </summary>
        public IList<Promotion> Promotions { get; }


        /// <summary>
        /// The constructor does not initialize this, so it is null until assigned, Root included.
        /// </summary>
        public List<IPromoNode> Nodes { get; set; }
        
        /// <summary>
        /// Sets only ParentGroupId. The ParentGroup navigation stays null here.
        /// </summary>
        public PromoGroup(Guid id, string name, Guid? parentGroupId, int priority, BonusRule bonusRule,
            DiscountRule discountRule, ExcludeRuleType discountRuleExcludedType,
            bool useMaxDiscount, int maxDiscountAmount)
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
            Promotions = new List<Promotion>(4);
        }

        /// <summary>
        /// One shared static instance with a fixed Id, no parent and priority 0. Its settable
        /// properties are shared by every user of Root.
        /// </summary>
        public static readonly PromoGroup Root = new PromoGroup(new Guid("9B44380D-DAB2-4E5B-A3C7-9F5CF9D9BEE8"),
            "Root", null, 0, BonusRule.Sum, DiscountRule.Sum, ExcludeRuleType.ByProduct, false, 0);
    }
}
