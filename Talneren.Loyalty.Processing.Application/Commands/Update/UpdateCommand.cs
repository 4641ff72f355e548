using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Commands.Update
{
    /// <summary>
    /// Команда обновления покупки
    /// </summary>
    public class UpdateCommand: ICommand<Common.Result>
    {
        /// <summary>
        /// Уникальный идентификатор покупки
        /// </summary>
        [Required, StringLength(50)]
        [SwaggerSchema("Уникальный идентификатор покупки")]
        public string Code { get; set; }
        
        /// <summary>
        /// Номер покупки
        /// </summary>
        [StringLength(50)]
        [SwaggerSchema("Номер покупки")]
        public string Number { get; set; }

        /// <summary>
        /// Товары
        /// </summary>
        [SwaggerSchema("Товары")]
        public ProductWithDiscountsDto[] Products { get; set; }

        /// <summary>
        /// Оплаты
        /// </summary>
        [SwaggerSchema("Оплаты")]
        public PaymentDto[] Payments { get; set; }

        /// <summary>
        /// Дополнительные поля
        /// </summary>
        [SwaggerSchema("Дополнительные поля")]
        public Dictionary<string, object> CustomFields { get; set; }

        /// <summary>
        /// Форма оплаты покупки
        /// </summary>
        [SwaggerSchema("Форма оплаты покупки")]
        public PaymentForm? PaymentForm { get; set; }

        /// <summary>
        /// Способ доставки
        /// </summary>
        [SwaggerSchema("Способ доставки")]
        public DeliveryMethod? DeliveryMethod { get; set; }

        /// <summary>
        /// Промокоды
        /// </summary>
        [SwaggerSchema("Промокоды")]
        public string[] PromoCodes { get; set; }
    }
}
