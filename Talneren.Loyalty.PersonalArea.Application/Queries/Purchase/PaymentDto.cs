using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Purchase
{
    /// <summary>
    /// Оплата
    /// </summary>
    [SwaggerSchema("Оплата")]
    public class PaymentDto
    {
        /// <summary>
        /// Тип оплаты
        /// </summary>
        [SwaggerSchema("Тип оплаты")]
        public PaymentType Type { get; set; }

        /// <summary>
        /// Сумма оплаты
        /// </summary>
        [SwaggerSchema("Сумма оплаты")]
        public double Amount { get; set; }

        /// <summary>
        /// Тип бонусов
        /// </summary>
        [SwaggerSchema("Тип бонусов")]
        public string BonusType { get; set; }
    }
}
