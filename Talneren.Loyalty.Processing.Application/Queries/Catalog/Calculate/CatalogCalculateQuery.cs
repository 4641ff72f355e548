/*
 * Input for the per-product catalog discount calculation, validated by DataAnnotations. It allows
 * at most 36 products and needs no quantities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Queries.Catalog.Calculate
{
    public class CatalogCalculateQuery : IQuery<Result<CatalogCalculateResultDto>>
    {
        [Required, SwaggerSchema("Данные клиента")]
        public ClientInfoDto Client { get; set; }

        [Required, SwaggerSchema("Дата и время")]
        public DateTime Date { get; set; }

        [Required, StringLength(50), SwaggerSchema("Код точки продажи")]
        public string ShopCode { get; set; }

        /// <summary>
        /// MaxLength limits the array to 36 items.
        /// </summary>
        [Required, MaxLength(36), SwaggerSchema("Товары")]
        public ProductInCatalogDto[] Products { get; set; }

        /// <summary>
        /// Not nullable and without an initializer, so an omitted value gets the enum's zero value,
        /// unlike CalculateQuery, which defaults to FullPayment.
        /// </summary>
        [SwaggerSchema("Форма оплаты")]
        public PaymentForm PaymentForm { get; set; }

        /// <summary>
        /// Omitted values likewise fall to the enum's zero value rather than Pickup.
        /// </summary>
        [SwaggerSchema("Способ доставки")]
        public DeliveryMethod DeliveryMethod { get; set; }

        [SwaggerSchema("Использовать только максимальную скидку")]
        public bool UseMaxDiscount { get; set; }
    }
}
