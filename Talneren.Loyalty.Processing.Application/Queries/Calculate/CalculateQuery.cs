/*
 * Request for a purchase calculation that a query handler answers with a Result of
 * CalculateResultDto. DataAnnotations attributes declare the input rules: required members, a
 * 50-character shop code, and a range for bonus spending.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Queries.Calculate
{
    public class CalculateQuery : IQuery<Result<CalculateResultDto>>
    {
        [Required, SwaggerSchema("Данные клиента")]
        public ClientInfoDto Client { get; set; }

        [Required, SwaggerSchema("Дата и время покупки")]
        public DateTime Date { get; set; }

        [Required, StringLength(50), SwaggerSchema("Код точки продажи")]
        public string ShopCode { get; set; }

        /// <summary>
        /// Required on an array only rejects null, so an empty product list still passes
        /// validation.
        /// </summary>
        [Required, SwaggerSchema("Товары в покупке")]
        public ProductWithMinPriceDto[] Products { get; set; }

        [SwaggerSchema("Промокоды")]
        public string[] PromoCodes { get; set; }

        /// <summary>
        /// RangeAttribute accepts null, so omitting the amount is valid; only a supplied value must
        /// lie between 0.01 and 100000000.
        /// </summary>
        [Range(0.01, 100000000), SwaggerSchema("Количество бонусных баллов, которое хочет потратить клиент")]
        public double? BonusAmountToPay { get; set; }

        [SwaggerSchema("Использовать только максимальную скидку")]
        public bool UseMaxDiscount { get; set; }

        /// <summary>
        /// Defaults to FullPayment when the field is absent, but the property is nullable, so an
        /// explicit null replaces the default.
        /// </summary>
        [SwaggerSchema("Форма оплаты покупки")]
        public PaymentForm? PaymentForm { get; set; } = Domain.PaymentForm.FullPayment;

        /// <summary>
        /// Defaults to Pickup in the same way; an explicit null is kept.
        /// </summary>
        [SwaggerSchema("Способ доставки")]
        public DeliveryMethod? DeliveryMethod { get; set; } = Domain.DeliveryMethod.Pickup;
    }
}
