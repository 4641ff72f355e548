/*
 * Describes one payment as a payment type and an amount, with validation attributes on both.
 */
using Talneren.Loyalty.Processing.Domain;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;


namespace Talneren.Loyalty.Processing.Application.Commands.Confirm
{
    public class PaymentDto
    {
        [Required]
        [Description("Тип оплаты")]
        public PaymentType Type { get; set; }

        [Required]
        [Range(0, 1000000000)]
        [Description("Сумма оплаты")]
        public double Amount { get; set; }
    }
}
