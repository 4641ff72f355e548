/*
 * Carries an updated card's identifier, number, contact, state and main-card flag.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Card
{
    public class CardUpdatedEvent : EntityIntegrationEvent
    {
        public Guid CardId { get; set; }
        public string Number { get; set; }
        public Guid ContactId { get; set; }
        /// <summary>
        /// The created event has no state field, so only this event carries it.
        /// </summary>
        public CardState State { get; set; }
        public bool IsMain { get; set; }
    }
}
