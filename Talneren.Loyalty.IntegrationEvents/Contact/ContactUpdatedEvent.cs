/*
 * Carries a contact's changed profile: brand, registration data, name parts, contacts, address,
 * birthday, gender, custom fields and subscriptions. It has the single ExternalId string but no
 * ExternalIds list. Nullable dates and Gender can be left unset.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public class ContactUpdatedEvent : EntityIntegrationEvent
    {
        public Guid ContactId { get; set; }
        public string ExternalId { get; set; }
        public Guid BrandId { get; set; }
        public Guid RegistrationShopId { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public DateTime? Birthday { get; set; }
        public Gender? Gender { get; set; }
        public Dictionary<string, object> CustomFields { get; set; }
        public List<SubscriptionDto> Subscriptions { get; set; }
    }
}
