/*
 * Carries a purchase-confirmation request through the CQRS pipeline to a handler that answers with
 * a Result wrapping a ConfirmResultDto. The fields match the create request, and data annotations
 * limit the input: some fields are required and codes are capped at 50 characters. Each
 * SwaggerSchema text describes its field in the generated API schema.
 */
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Talneren.Loyalty.Processing.Application.Commands.Confirm
{
    /// <summary>
    /// The type argument fixes the reply shape: a success carries a ConfirmResultDto, not just a
    /// status.
    /// </summary>
    public class ConfirmCommand : ICommand<Result<ConfirmResultDto>>
    {
        [Required]
        [StringLength(50)]
        [SwaggerSchema("Уникальный идентификатор покупки")]
        public string Code { get; set; }

        [StringLength(50)]
        [SwaggerSchema("Номер покупки")]
        public string Number { get; set; }


        [Required]
        [SwaggerSchema("Данные клиента")]
        public ClientInfoDto Client { get; set; }

        /// <summary>
        /// Uses DateTimeRequired rather than Required, unlike the matching field on the create
        /// request.
        /// </summary>
        [DateTimeRequired]
        [SwaggerSchema("Дата и время покупки")]
        public DateTime Date { get; set; }

        [Required]
        [StringLength(50)]
        [SwaggerSchema("Код точки продажи")]
        public string ShopCode { get; set; }

        [StringLength(50)]
        [SwaggerSchema("Код кассы")]
        public string CashdeskCode { get; set; }

        /// <summary>
        /// Each line uses ProductWithDiscountsDto, so discounts travel with the products rather
        /// than in a separate list.
        /// </summary>
        [Required]
        [SwaggerSchema("Товары в покупке")]
        public ProductWithDiscountsDto[] Products { get; set; }

        [Required]
        [SwaggerSchema("Оплаты")]
        public PaymentDto[] Payments { get; set; }

        [SwaggerSchema("Промокоды")]
        public string[] PromoCodes { get; set; }

        /// <summary>
        /// Values are typed as object, so anything the JSON binder produces can arrive here
        /// unchecked.
        /// </summary>
        [SwaggerSchema("Дополнительные поля")]
        public Dictionary<string, object> CustomFields { get; set; }

        /// <summary>
        /// A plain bool defaults to false, so a request that omits the field runs in normal mode.
        /// </summary>
        [SwaggerSchema("Тестовый режим. Изменения в БД не сохраняются.")]
        public bool IsTesting { get; set; }

        /// <summary>
        /// An omitted field keeps FullPayment, but an explicit null from the caller overrides the
        /// initializer and leaves the property null.
        /// </summary>
        [SwaggerSchema("Форма оплаты покупки")]
        public PaymentForm? PaymentForm { get; set; } = Domain.PaymentForm.FullPayment;

        [SwaggerSchema("Способ доставки")]
        public DeliveryMethod? DeliveryMethod { get; set; } = Domain.DeliveryMethod.Pickup;
    }
}
