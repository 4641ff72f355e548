/*
 * Records a tracked event for a contact, and first registers the contact when no match is found
 * and the request names no loyalty id or card number. Email and phone are normalised, then an
 * optional shop and the brand are resolved by code, and the contact is looked up through
 * IContactStorage. A new contact is added with a ContactCreated integration event. The event type
 * is then found by code or created, and if it is active a ContactEvent and a TrackContact
 * integration event are added. A single SaveChanges at the end persists all of it, and any early
 * failure returns before anything is added.
 */
using System;
using System.Linq;
using Talneren.Common.CQRS;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.PersonalArea.Application.Services.CreateSubscriptions;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.ContactEvents;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using ContactEvent = Talneren.Loyalty.PersonalArea.Domain.ContactEvents.ContactEvent;
using Gender = Talneren.Loyalty.PersonalArea.Domain.Gender;
using IUnitOfWork = Talneren.Common.IUnitOfWork;
using Subscription = Talneren.Loyalty.PersonalArea.Domain.Subscriptions.Subscription;
using ContactCreatedEvent = Talneren.Loyalty.IntegrationEvents.Contact.ContactCreatedEvent;
using SubscriptionDto = Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionDto;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Track
{
    public class TrackCommandHandler : ICommandHandler<TrackCommand, Result>
    {
        private readonly IStorage _storage;
        private readonly IContactStorage _contactStorage;
        private readonly IBrandStorage _brandStorage;
        private readonly ICreateSubscriptionsService _createSubscriptionsService;

        public TrackCommandHandler(
            IStorage storage,
            IContactStorage contactStorage,
            IBrandStorage brandStorage,
            ICreateSubscriptionsService createSubscriptionsService)
        {
            _storage = storage;
            _contactStorage = contactStorage;
            _brandStorage = brandStorage;
            _createSubscriptionsService = createSubscriptionsService;
        }

        public Result Handle(TrackCommand command)
        {
            // Email is converted unconditionally, while phone is converted only when non-empty and
            // otherwise stays null.
            var email = EmailConverter.ConvertEmail(command.Contact.Email);

            string phone = null;
            if (!string.IsNullOrEmpty(command.Contact.Phone))
                phone = PhoneConverter.ConvertToUniversalFormat(command.Contact.Phone);

            Shop shop = null;
            // An empty ShopCode means no shop, but a code that matches no shop fails with
            // shop_not_found instead of being dropped.
            if (!string.IsNullOrEmpty(command.ShopCode))
            {
                shop = _storage.Shop.FirstOrDefault(s => s.Code == command.ShopCode);
                if (shop == null)
                    return Result.Fail("shop_not_found");
            }

            var brand = _brandStorage.GetByCode(command.Contact.BrandCode);
            if (brand == null)
                return Result.Fail("brand_not_found");

            // The converted phone and email are passed, so matching uses the normalised forms
            // rather than the raw input.
            Domain.Contact contact = _contactStorage.FindContact(
                command.Contact.LoyaltyId,
                command.Contact.Id,
                command.Contact.CardNumber,
                phone,
                email,
                brand,
                command.Contact.Ids);
            
            if (contact == null)
            {
                // A loyalty id or card number points to an existing contact, so a miss on either
                // fails instead of creating one; only lookups by other identifiers go on to
                // registration.
                if (command.Contact.LoyaltyId != Guid.Empty || !string.IsNullOrEmpty(command.Contact.CardNumber))
                    return Result.Fail("contact_not_found");

                var subscriptions = _createSubscriptionsService.CreateSubscriptions(command.Contact.Subscriptions);

                // The new contact gets a fresh Guid. Gender is mapped between enums through its
                // integer value, so a value of 1 becomes whichever domain Gender member is 1.
                contact = new Domain.Contact(
                    Guid.NewGuid(),
                    command.Contact.Id,
                    new Domain.Name(command.Contact.FirstName, command.Contact.Surname, command.Contact.MiddleName),
                    email,
                    phone,
                    new ContactAddress(command.Contact.Country, command.Contact.City, command.Contact.Address),
                    brand,
                    command.Contact.CustomFields,
                    subscriptions,
                    shop,
                    command.DateTime,
                    command.Contact.Gender == null ? (Gender?) null : (Gender) (int) command.Contact.Gender,
                    command.Contact.Birthday);

                // The event is built before Add and SaveChanges, so it carries the id already set
                // in memory; RecordId and ContactId are both that new id.
                var @event = CreateEvent(contact);
                _storage.Contact.Add(contact);
                _storage.SaveEvent("ContactCreated", @event);
            }

            var eventType = _storage.ContactEventType.FirstOrDefault(r => r.Code == command.EventCode);
            // Unknown event codes produce a new active type, so any code is accepted; this method
            // only references it from the ContactEvent below and never adds it to
            // ContactEventType.
            if (eventType == null)
                eventType = new ContactEventType(Guid.NewGuid(), command.EventCode, true);

            // A known but inactive type skips the event and its message, yet the command still
            // succeeds and a newly created contact is still saved.
            if (eventType.IsActive)
            {
                var contactEvent = new ContactEvent(contact, eventType, shop, command.DateTime, command.Data);
                _storage.ContactEvent.Add(contactEvent);

                var @event = CreateEvent(contactEvent);
                _storage.SaveEvent("TrackContact", @event);
            }

            _storage.SaveChanges();
            return Result.Success();
        }

        /// <summary>
        /// Data is serialised to a JSON string with System.Text.Json; null Data and a missing shop
        /// both become null.
        /// </summary>
        private static TrackContactEvent CreateEvent(ContactEvent contactEvent)
        {
            return new TrackContactEvent
            {
                RecordId = contactEvent.Id,
                Type = new ContactEventTypeDto
                {
                    Id = contactEvent.Type.Id,
                    Code = contactEvent.Type.Code
                },
                ContactId = contactEvent.Contact.Id,
                DateTime = contactEvent.DateTime,
                ShopId = contactEvent.Shop?.Id,
                Data = contactEvent.Data == null ? null : System.Text.Json.JsonSerializer.Serialize(contactEvent.Data),
            };
        }

        /// <summary>
        /// Gender, channel and status are cast by number between domain and integration enums, and
        /// a missing registration shop becomes Guid.Empty rather than null.
        /// </summary>
        private static ContactCreatedEvent CreateEvent(Domain.Contact contact)
        {
            return new ContactCreatedEvent
            {
                RecordId = contact.Id,
                ContactId = contact.Id,
                ExternalId = contact.ExternalId,
                Email = contact.Email,
                FirstName = contact.Name.FirstName,
                Surname = contact.Name.Surname,
                MiddleName = contact.Name.MiddleName,
                Name = contact.Name.ToString(),
                Birthday = contact.Birthday,
                City = contact.Address.City,
                Address = contact.Address.Address,
                Phone = contact.Phone,
                Gender = contact.Gender == null ? null : (Talneren.Loyalty.IntegrationEvents.Contact.Gender?) contact.Gender,
                RegistrationDate = contact.RegistrationDate,
                Country = contact.Address.Country,
                Subscriptions = contact.Subscriptions.Select(s => new SubscriptionDto
                {
                    Id = s.Id,
                    Channel = (Talneren.Loyalty.IntegrationEvents.Contact.Channel)s.Channel,
                    Status = (Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionStatus)s.Status,
                    TypeId = s.TypeId,
                    Category = s.Category,
                    Source = s.Source,
                    UnsubscribeReasonId = s.Reason?.Id
                }).ToList(),
                BrandId = contact.Brand.Id,
                CustomFields = contact.CustomFields,
                RegistrationShopId = contact.RegistrationPlace?.Id ?? Guid.Empty
            };
        }
    }
}
