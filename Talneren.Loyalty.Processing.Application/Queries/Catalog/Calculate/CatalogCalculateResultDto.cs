/*
 * Response of the catalog calculation: the resolved client plus one entry per product, each with
 * its total discount and a breakdown by promotion and discount type.
 */
using System;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Services;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Queries.Catalog.Calculate
{
    public class CatalogCalculateResultDto
    {
        [SwaggerSchema("Данные клиента")]
        public ContactDto Client { get; set; }

        [SwaggerSchema("Скидки на товары")]
        public CatalogProductDiscountDto[] ProductDiscounts { get; set; }
    }

    public class CatalogProductDiscountDto
    {
        [SwaggerSchema("Код продукта")]
        public string Code { get; set; }

        [SwaggerSchema("Скидки, распространяющиеся на продукт")]
        public CatalogDiscountDto[] Discounts { get; set; }

        /// <summary>
        /// Filled from the purchase product's TotalDiscount.
        /// </summary>
        [SwaggerSchema("Сумма скидок в денежных еденицах")]
        public double Discount { get; set; }
    }

    public class CatalogDiscountDto
    {
        /// <summary>
        /// Null when the discount came with no benefit.
        /// </summary>
        [SwaggerSchema("Акция")]
        public PromoDto Promotion { get; set; }

        [SwaggerSchema("Тип скидки")]
        public DiscountType Type { get; set; }

        [SwaggerSchema("Скидка в денежных еденицах")]
        public double Discount { get; set; }
    }
}
