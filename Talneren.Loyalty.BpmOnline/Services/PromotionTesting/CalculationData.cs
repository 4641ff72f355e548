/*
 * Discounts, bonus balances and charged bonuses for a test purchase; CreatePurchaseResult carries
 * it as Data.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class CalculationData
    {
        public IList<ProductDiscountDto> ProductDiscounts { get; set; }
        public IList<BonusBalanceDto> BonusBalances { get; set; }
        public ChargeDto[] ChargedBonuses { get; set; }
    }

    /// <summary>
    /// Unlike DiscountDto, this holds the promo code as plain text and adds Id and ParentId Guids.
    /// </summary>
    public class ProductDiscountDto
    {
        public int Index { get; set; }
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public PromoDto Promotion { get; set; }
        public string PromoCode { get; set; }
        public double Discount { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Balance for one bonus type, named by TypeCode and TypeName rather than by a dictionary key
    /// as in CalculateData.BonusInfo.
    /// </summary>
    public class BonusBalanceDto
    {
        public string TypeCode { get; set; }
        public string TypeName { get; set; }
        public double Balance { get; set; }
        public double TotalBalance { get; set; }
    }
}
