/*
 * Carries an updated shop's id, code, name and description as settable properties.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Shop
{
    public class ShopUpdatedEvent : EntityIntegrationEvent
    {
        public Guid ShopId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
