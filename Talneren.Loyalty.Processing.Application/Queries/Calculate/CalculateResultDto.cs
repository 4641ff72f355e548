/*
 * Defines the response shape of the calculate query, with a Russian Swagger description on each
 * property. CalculateResultDto carries the contact, per-product discounts, the promotions behind
 * those discounts, bonus info keyed by bonus type, and possible discounts. Its flat bonus fields
 * copy the default bonus type's entry from BonusInfo. The nested classes group possible discounts
 * by promotion, each giving a percentage, a product quantity and the codes of the products it
 * applies to.
 */
using Swashbuckle.AspNetCore.Annotations;
using Talneren.Loyalty.Processing.Application.SharedDto;
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Application.Queries.Calculate
{
    public class CalculateResultDto
    {
        [SwaggerSchema("Данные клиента")]
        public ContactDto Client { get; set; }

        [SwaggerSchema("Скидки на товары")]
        public ProductDiscountDto[] ProductDiscounts { get; set; }

        /// <summary>
        /// This is the same list the handler fills while building discount rows, so it holds one
        /// entry per promotion id.
        /// </summary>
        [SwaggerSchema("Акции, условиям которых удовлетворяет данная покупка")]
        public List<PromoDto> ActivatedPromotions { get; set; }

        /// <summary>
        /// Keyed by bonus type code; the flat bonus fields below come from the default type's
        /// entry.
        /// </summary>
        [SwaggerSchema("Информация о бонусных баллах")]
        public Dictionary<string, BonusInfoDto> BonusInfo { get; set; }

        [SwaggerSchema("Бонусный баланс (количество бонусных баллов, которые можно потратить, если нет доп. ограничений по сумме чека)")]
        public double BonusBalance { get; set; }

        [SwaggerSchema("Общий Бонусный баланс (BonusBalance + сумма будущих начислений)")]
        public double TotalBonusBalance { get; set; }

        /// <summary>
        /// Copied from the default type's AvailableAmount, which the handler caps at the balance.
        /// </summary>
        [SwaggerSchema("Максимальное количество бонусных баллов, доступных для оплаты данной покупки")]
        public double AvailableBonusAmount { get; set; }

        [SwaggerSchema("Минимальное количество бонусных баллов, доступных для оплаты данной покупки")]
        public double MinAvailableBonusAmount { get; set; }

        [SwaggerSchema("Достуные скидки и подарки")]
        public PossibleDiscountInPromotionDto[] PossibleDiscounts { get; set; }
    }

    public class PossibleDiscountInPromotionDto
    {
        [SwaggerSchema("Скидки")]
        public PossibleDiscountDto[] Discounts { get; set; }
        [SwaggerSchema("Акция")]
        public PromoDto Promotion { get; set; }
    }

    public class PossibleDiscountDto
    {
        /// <summary>
        /// Set from the possible discount's Amount.
        /// </summary>
        [SwaggerSchema("Скидка в процентах")]
        public double Percent { get; set; }

        [SwaggerSchema("Количество товаров")]
        public int ProductQuantity { get; set; }

        [SwaggerSchema("Товары")]
        public PossibleDiscountProductDto[] Products { get; set; }
    }

    public class PossibleDiscountProductDto
    {
        [SwaggerSchema("Код товара")]
        public string Code { get; set; }
    }
}
