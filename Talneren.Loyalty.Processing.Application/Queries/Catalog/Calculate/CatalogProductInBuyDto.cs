/*
 * One catalog item, priced for a single unit. MinPrice is optional and defaults to 0. The handler
 * wraps each item as a quantity-1 product.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Queries.Catalog.Calculate
{
    public class ProductInCatalogDto
    {
        [Required, StringLength(50), SwaggerSchema("Код товара")]
        public string Code { get; set; }

        [Required, Range(0, 100000000), SwaggerSchema("Цена товара")]
        public double Price { get; set; }

        [Range(0, 100000000), SwaggerSchema("Минимальная цена товара")]
        public double MinPrice { get; set; }
    }
}
