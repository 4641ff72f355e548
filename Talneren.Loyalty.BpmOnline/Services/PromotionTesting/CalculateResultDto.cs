/*
 * Shapes of a calculate reply from processing: the IProcessingResponse envelope with a success
 * flag, error text and HTTP status, and data holding discounts per product, the promotions that
 * fired and bonus balances per key.
 */
using System.Net;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    /// <summary>
    /// Implements IProcessingResponse so that CreatePurchaseResult.SetError can copy its Error and
    /// ErrorCode.
    /// </summary>
    public class CalculateResultDto : IProcessingResponse
    {
        public CalculateData Data { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
        public HttpStatusCode ErrorCode { get; set; }
    }

    public class CalculateData
    {
        public System.Collections.Generic.List<CalculateProductDiscountDto> ProductDiscounts { get; set; }
        public PromoDto[] ActivatedPromotions { get; set; }
        /// <summary>
        /// Bonus balances keyed by a string, each holding a Balance and a TotalBalance.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, BonusInfoDto> BonusInfo { get; set; }
    }

    /// <summary>
    /// Discounts for one product identified by Index, with each entry in Discounts and one separate
    /// Discount figure.
    /// </summary>
    public class CalculateProductDiscountDto
    {
        public int Index { get; set; }
        public DiscountDto[] Discounts { get; set; }
        public double Discount { get; set; }
    }

    /// <summary>
    /// One discount entry, naming its promotion, the promo code that applied if any, a type string
    /// and the amount.
    /// </summary>
    public class DiscountDto
    {
        public PromoDto Promotion { get; set; }
        public PromoCodeDto PromoCode { get; set; }
        public string Type { get; set; }
        public double Discount { get; set; }
    }

    public class BonusInfoDto
    {
        public double Balance { get; set; }
        public double TotalBalance { get; set; }
    }
}
