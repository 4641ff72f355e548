/*
 * Extends the integration price DTO with Id, the ProductPrice row id used to flag rows as sent.
 */
namespace Talneren.Loyalty.BpmOnline.Services.SendPriceListService
{
    using System;

    using Talneren.Loyalty.IntegrationEvents.PriceList;

    public class ProductPriceDto : global::Talneren.Loyalty.IntegrationEvents.PriceList.ProductPriceDto
    {
        public Guid Id { get; set; }
    }
}
