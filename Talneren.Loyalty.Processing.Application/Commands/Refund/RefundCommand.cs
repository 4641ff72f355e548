/*
 * Describes a refund request as an ICommand returning a Result. The refund document code, order
 * code, refund time and shop code are mandatory, and data annotations cap each code at 50
 * characters.
 */
using System;
using Talneren.Common.CQRS;
using System.ComponentModel.DataAnnotations;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Commands.Refund
{
    public class RefundCommand : ICommand<Common.Result>
    {
        [Required]
        [StringLength(50)]
        [SwaggerSchema("Код документа возврата")]
        public string Code { get; set; }
  
        [Required]
        [StringLength(50)]
        [SwaggerSchema("Код заказа")]
        public string OrderCode { get; set; }
        
        [Required]
        [SwaggerSchema("Дата и время возврата")]
        public DateTime Date { get; set; }
        
        [Required]
        [StringLength(50)]
        [SwaggerSchema("Код точки продаж, где осуществляется возврат")]
        public string ShopCode { get; set; }
        
        /// <summary>
        /// Not marked Required, so a request without it passes validation and this property is
        /// null.
        /// </summary>
        [SwaggerSchema("Возвращаемые товары ")]
        public ProductDto[] RefundProducts { get; set; }
    }
}
