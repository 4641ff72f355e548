/*
 * Carries a discount for the item at Index. Per its Description, Discount is an amount of money.
 */
using System.ComponentModel;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class ProductDiscountDto
    {
        public int Index { get; set; }

        [Description("Сумма скидки в денежных еденицах")]
        public double Discount { get; set; }
    }
}
