/*
 * Reports discounts for each receipt line. ProductDiscountDto ties a line Index to the DiscountDto
 * entries applied to it and to a money total. Each DiscountDto names the promotion, an optional
 * promo code, the discount type and the amount.
 */
using Talneren.Loyalty.Processing.Domain.Services;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    public class ProductDiscountDto
    {
        [SwaggerSchema("Порядковый номер позиции чека")]
        public int Index { get; set; }
        
        [SwaggerSchema("Скидки, применённые к позиции чека")]
        public DiscountDto[] Discounts { get; set; }
        
        [SwaggerSchema("Сумма скидок в денежных еденицах")]
        public double Discount { get; set; }

        public double DiscountedPrice { get; set; }
    }

    public class DiscountDto
    {
        [SwaggerSchema("Акция")]
        public PromoDto Promotion { get; set; }
        
        [SwaggerSchema("Применённый промокод")]
        public PromoCodeDto PromoCode { get; set; }
        
        [SwaggerSchema("Тип скидки")]
        public DiscountType Type { get; set; }
        
        [SwaggerSchema("Скидка в денежных еденицах")]
        public double Discount { get; set; }
    }

    /// <summary>
    /// Only the code string of an applied promo code is exposed.
    /// </summary>
    public class PromoCodeDto
    {
        [SwaggerSchema("Код")]
        public string Code { get; set; }
    }
}
