/*
 * Carries an updated cash desk's identifier, code and name.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Cashdesk
{
    public class CashdeskUpdatedEvent : EntityIntegrationEvent
    {
        public Guid CashdeskId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
