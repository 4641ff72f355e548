/*
 * Base for the entity events here, adding a RecordId Guid to the shared IntegrationEvent type.
 */
using Talneren.Common.Events;
using System;

namespace Talneren.Loyalty.IntegrationEvents
{
    public class EntityIntegrationEvent : IntegrationEvent
    {
        public Guid RecordId { get; set; }
    }
}
