/*
 * Price list events: an update with its name and changed prices, and the removal of one product
 * price.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.PriceList
{
  public class PriceListUpdatedEvent : EntityIntegrationEvent
  {
        public string Name { get; set; }
        /// <summary>
        /// Only the prices that changed, each as a product id and price pair.
        /// </summary>
        public ProductPriceDto[] ChangedPrices { get; set; }
    }
    /// <summary>
    /// Identifies the removed price by both product and price list, since one product can have
    /// prices in several lists.
    /// </summary>
    public class ProductPriceDeletedEvent : EntityIntegrationEvent
    {
        public Guid ProductId { get; set; }
        public Guid PriceListId { get; set; }
    }

    public class ProductPriceDto
    {
        public Guid ProductId { get; set; }
        public double Price { get; set; }
    }
}
