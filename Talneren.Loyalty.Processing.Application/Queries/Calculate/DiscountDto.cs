/*
 * Describe one discount applied to a receipt position: the promotion behind it, the promo code
 * used if any, its domain DiscountType and its money amount, with PromoCodeDto nested inside as
 * the code reference.
 */
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain.Services;
using Swashbuckle.AspNetCore.Annotations;
using System;

namespace Talneren.Loyalty.Processing.Application.Queries.Calculate
{
    public class DiscountDto
    {
        [SwaggerSchema("Акция")]
        public Talneren.Loyalty.Processing.Application.SharedDto.PromoDto Promotion { get; set; }
        [SwaggerSchema("Применённый промокод")]
        public PromoCodeDto PromoCode { get; set; }
        [SwaggerSchema("Тип скидки")]
        public DiscountType Type { get; set; }
        [SwaggerSchema("Скидка в денежных еденицах")]
        public double Discount { get; set; }
    }

    public class PromoCodeDto
    {
        [SwaggerSchema("Id промокода")]
        public int? Id { get; set; }
        [SwaggerSchema("Код")]
        public string Code { get; set; }
    }

}
