/*
 * Money discount for one purchase line, identified by the Index carried over from the matching
 * ProductDto.
 */
using System.ComponentModel;

namespace Talneren.Loyalty.Processing.Application.Queries.ProductDiscount
{
    public class ProductDiscountDto
    {
        public int Index { get; set; }

        [Description("Сумма скидки в денежных еденицах")]
        public double Discount { get; set; }
    }
}
