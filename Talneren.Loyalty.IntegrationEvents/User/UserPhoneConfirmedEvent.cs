/*
 * Integration event payload that pairs a user id with a contact id for phone confirmation.
 */
using System;
using Talneren.Common.Events;

namespace Talneren.Loyalty.IntegrationEvents.User
{
    public class UserPhoneConfirmedEvent : IntegrationEvent
    {
        public Guid UserId { get; set; }
        public Guid ContactId { get; set; }
    }
}
