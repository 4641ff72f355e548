/*
 * Describes receipt lines sent to the API. The validation ranges include both ends, so a price or
 * quantity of 0 is accepted, and Quantity is a double, which allows fractional amounts such as
 * 0.5. The two derived classes inherit every attribute of ProductDto. One adds a minimum price,
 * and the other adds applied discounts and free-form extra fields.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    [SwaggerSchema("Линия чека")]
    public class ProductDto
    {
        /// <summary>
        /// Index identifies the line within the purchase and is limited to 0 through 10000.
        /// </summary>
        [Required]
        [Range(0, 10000)]
        [SwaggerSchema("Порядковый номер товара в покупке")]
        public int Index { get; set; }
        
        [Required]
        [StringLength(50)]
        [SwaggerSchema("Код товара")]
        public string Code { get; set; }
        
        [Required]
        [Range(0, 100000000)]
        [SwaggerSchema("Цена товара")]
        public double Price { get; set; }
        
        [Required]
        [Range(0, 1000000)]
        [SwaggerSchema("Количество товара в позиции")]
        public double Quantity { get; set; }
    }
    
    [SwaggerSchema("Линия чека")]
    public class ProductWithMinPriceDto: ProductDto
    {
        [Range(0, 100000000)]
        [SwaggerSchema("Минимальная цена товара")]
        public double MinPrice { get; set; }
    }
    
    [SwaggerSchema("Линия чека")]
    public class ProductWithDiscountsDto: ProductDto
    {
        [SwaggerSchema("Примененные скидки")]
        public DiscountDto[] Discounts { get; set; }
        
        [SwaggerSchema("Дополнительные поля")]
        public Dictionary<string, object> CustomFields { get; set; }
    }
}
