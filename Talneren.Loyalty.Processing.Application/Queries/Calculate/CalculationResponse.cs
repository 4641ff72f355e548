/*
 * Describes the discount result for one receipt position: its index, each discount applied to it,
 * and their total in money.
 */
using System;
using Swashbuckle.AspNetCore.Annotations;
using System.ComponentModel.DataAnnotations;

namespace Talneren.Loyalty.Processing.Application.Queries.Calculate
{
    public class ProductDiscountDto
    {
        [SwaggerSchema("Порядковый номер позиции чека")]
        public int Index { get; set; }

        [SwaggerSchema("Скидки, применённые к позиции чека")]

        public DiscountDto[] Discounts { get; set; }
        [SwaggerSchema("Сумма скидок в денежных еденицах")]
        public double Discount { get; set; }
        /// <summary>
        /// Has no SwaggerSchema description, so the generated API schema lists it without one.
        /// </summary>
        public double DiscountedPrice { get; set; }

        

    }


}
