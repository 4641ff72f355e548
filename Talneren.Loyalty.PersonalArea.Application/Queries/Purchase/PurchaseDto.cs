using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Purchase
{
    /// <summary>
    /// Покупка
    /// </summary>
    [SwaggerSchema("Покупка")]
    public class PurchaseDto
    {
        /// <summary>
        /// Идентификатор покупки
        /// </summary>
        [SwaggerSchema("Идентификатор покупки")]
        public string Id { get; set; }

        /// <summary>
        /// Номер
        /// </summary>
        [SwaggerSchema("Номер")]
        public string Number { get; set; }

        /// <summary>
        /// Дата/время покупки
        /// </summary>
        [SwaggerSchema("Дата/время покупки")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Точка продаж или сайт
        /// </summary>
        [SwaggerSchema("Точка продаж или сайт")]
        public ShopDto Shop { get; set; }

        /// <summary>
        /// Товары
        /// </summary>
        [SwaggerSchema("Товары")]
        public List<ProductDto> Products { get; set; }

        /// <summary>
        /// Сумма
        /// </summary>
        [SwaggerSchema("Сумма")]
        public double Total { get; set; }

        /// <summary>
        /// Начисленные бонусные баллы
        /// </summary>
        [SwaggerSchema("Начисленные бонусные баллы")]
        public ChargeBonusDto[] ChargedBonuses { get; set; }

        /// <summary>
        /// Оплаты
        /// </summary>
        [SwaggerSchema("Оплаты")]
        public List<PaymentDto> Payments { get; set; }
    }
}
