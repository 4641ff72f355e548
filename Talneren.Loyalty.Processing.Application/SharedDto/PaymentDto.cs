/*
 * Describes one payment in a request. BonusType holds a bonus type code, which
 * CreatePaymentsService resolves only when Type is Bonus. Amount must lie between 0 and
 * 1,000,000,000 inclusive.
 */
using System.ComponentModel.DataAnnotations;
using Talneren.Loyalty.Processing.Domain;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    [SwaggerSchema("Оплата")]
    public class PaymentDto
    {
        [Required]
        [SwaggerSchema("Тип оплаты")]
        public PaymentType Type { get; set; }
        
        [StringLength(50)]
        [SwaggerSchema("Тип бонусов")]
        public string BonusType { get; set; }
        
        [Required]
        [Range(0, 1000000000)]
        [SwaggerSchema("Сумма оплаты")]
        public double Amount { get; set; }
    }
}
