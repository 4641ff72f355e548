/*
 * Discount query result: per-line discounts and activated promotion names on success, or IsSuccess
 * false with an ErrorCode such as product_not_found.
 */
using System.ComponentModel;

namespace Talneren.Loyalty.Processing.Application.Queries.ProductDiscount
{
    public class ProductDiscountResultDto
    {
        public ProductDiscountDto[] ProductDiscounts { get; set; }

        public PromoDto[] ActivatedPromotions { get; set; }

        public bool IsSuccess { get;  set; }

        public string ErrorCode { get;  set; }
    }

    public class PromoDto
    {
        [Description("Название")]
        public string Name { get; set; }
    }
}
