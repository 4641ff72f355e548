/*
 * Carries a created product's id, code and name as settable properties.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Product
{
    public class ProductCreatedEvent : EntityIntegrationEvent
    {
        public Guid ProductId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
