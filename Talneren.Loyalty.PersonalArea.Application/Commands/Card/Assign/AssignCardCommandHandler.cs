/*
 * Attaches an existing card, found by its number, to a contact, and creates that contact first
 * when none matches. Handle rejects a card that is missing, blocked or already attached, then
 * normalizes email and phone, resolves the optional shop and the required brand, and searches for
 * the contact. A new contact is built only when the request carried no LoyaltyId, Id or
 * CardNumber, and its ContactCreated event is saved before the CardUpdated event. Every Fail
 * return happens before any Add or SaveEvent, and only success reaches SaveChanges.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.PersonalArea.Application.Services.CreateSubscriptions;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using Contact = Talneren.Loyalty.PersonalArea.Domain.Contact;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Card.Assign
{
    /// <summary>
    /// Обработчик команды на привязку карты к контакту
    /// </summary>
    public class AssignCardCommandHandler : ICommandHandler<AssignCardCommand, Result>
    {
        /// <summary>
        /// The storage supplies the Card, Shop and Contact sets plus SaveEvent and SaveChanges. The
        /// other three services handle contact lookup, brand resolution and subscription building.
        /// </summary>
        private readonly IStorage _storage;
        private readonly IContactStorage _contactStorage;
        private readonly IBrandStorage _brandStorage;
        private readonly ICreateSubscriptionsService _createSubscriptionsService;

        public AssignCardCommandHandler(IStorage storage, IContactStorage contactStorage, IBrandStorage brandStorage,
            ICreateSubscriptionsService createSubscriptionsService)
        {
            _storage = storage;
            _contactStorage = contactStorage;
            _brandStorage = brandStorage;
            _createSubscriptionsService = createSubscriptionsService;
        }
        
        public Result Handle(AssignCardCommand command)
        {
            // Include loads the card's Contact together with the card, so the already-attached
            // check below reads the stored link and not an unloaded navigation.
            var card = _storage.Card.Include(c => c.Contact).FirstOrDefault(c => c.Number == command.CardNumber);
            if (card == null)
            {
                return Result.Fail($"card_not_found");
            }
            // The checks run in this order, so a blocked card that also has a contact reports
            // card_blocked.
            if (card.State == Domain.CardState.Blocked)
            {
                return Result.Fail($"card_blocked");
            }
            if (card.Contact != null)
            {
                return Result.Fail($"card_is_already_attached");
            }
            
            // Email and phone are normalized once and reused for both the lookup and a new
            // contact. An empty phone stays null.
            var email = EmailConverter.ConvertEmail(command.Contact.Email);
            
            string phone = null;
            if (!string.IsNullOrEmpty(command.Contact.Phone))
            {
                phone = PhoneConverter.ConvertToUniversalFormat(command.Contact.Phone);
            }

            Domain.Shop shop = null;
            // The shop is optional: with no ShopCode the contact gets no registration shop, but a
            // code that matches no shop fails the command.
            if (!string.IsNullOrEmpty(command.ShopCode))
            {
                shop = _storage.Shop.FirstOrDefault(s => s.Code == command.ShopCode);
                if (shop == null)
                {
                    return Result.Fail($"shop_not_found");
                }
            }

            var brand = _brandStorage.GetByCode(command.Contact.BrandCode);
            if (brand == null)
            {
                return Result.Fail("brand_not_found");
            }

            // The brand resolved above scopes the lookup, together with the normalized phone and
            // email and the command's Ids. A null result counts as no match.
            var contact = _contactStorage.FindContact(
                command.Contact.LoyaltyId,
                command.Contact.Id,
                command.Contact.CardNumber,
                phone,
                email,
                brand,
                command.Contact.Ids);

            if (contact == null)
            {
                // Example: LoyaltyId is Guid.Empty, CardNumber and Id are empty, a phone is given
                // and nothing matches, so a new contact is created. If any of these three
                // identifiers was supplied and matched nothing, the command returns
                // contact_not_found.
                if (command.Contact.LoyaltyId != Guid.Empty
                    || !string.IsNullOrEmpty(command.Contact.CardNumber)
                    || !string.IsNullOrEmpty(command.Contact.Id))
                {
                    return Result.Fail("contact_not_found");
                }
                
                //создание
                
                var subscriptions = _createSubscriptionsService.CreateSubscriptions(command.Contact.Subscriptions);
                
                var contactId = Guid.NewGuid();
                contact = new Domain.Contact(
                    contactId, 
                    command.Contact.Id, 
                    new Name(command.Contact.FirstName, command.Contact.Surname,
                        command.Contact.MiddleName), 
                    email, 
                    phone, 
                    new ContactAddress(command.Contact.Country, command.Contact.City, command.Contact.Address),
                    brand,
                    command.Contact.CustomFields,
                    subscriptions,
                    shop,
                    command.DateTime,
                    (Domain.Gender?) command.Contact.Gender,
                    command.Contact.Birthday,
                    null);
                // The event is built from the constructed contact, so it carries the values the
                // constructor stored. EF Core persists the Add only at SaveChanges below.
                var @event = CreateEvent(contact);
                _storage.Contact.Add(contact);
                _storage.SaveEvent("ContactCreated", @event);
            }
    
            // CreateCardUpdatedEvent reads card.Contact, so it must run after AssignContact.
            card.AssignContact(contact);
            var cardEvent = CreateCardUpdatedEvent(card);
            _storage.SaveEvent("CardUpdated", cardEvent);
            _storage.SaveChanges();
            
            return Result.Success();
        }

        /// <summary>
        /// RecordId and CardId both take the card's Guid. The state is cast to the event enum by
        /// its numeric value.
        /// </summary>
        private static CardUpdatedEvent CreateCardUpdatedEvent(Domain.Card card)
        {
            var @event = new CardUpdatedEvent
            {
                RecordId = card.Id,
                CardId = card.Id,
                ContactId = card.Contact.Id,
                Number = card.Number,
                State = (Talneren.Loyalty.IntegrationEvents.Card.CardState)card.State
            };
            return @event;
        }
        
        /// <summary>
        /// Flattens the contact into the event payload: name parts plus the full name string,
        /// address parts, subscriptions copied one by one with a null reason id when there is no
        /// reason, and RegistrationShopId as Guid.Empty when there is no registration place.
        /// </summary>
        private static ContactCreatedEvent CreateEvent(Domain.Contact contact)
        {
            var @event = new ContactCreatedEvent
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
                Gender = (Talneren.Loyalty.IntegrationEvents.Contact.Gender?) contact.Gender,
                RegistrationDate = contact.RegistrationDate,
                Country = contact.Address.Country,
                Subscriptions = contact.Subscriptions.Select(s => new Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionDto()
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
            return @event;
        }
    }
}
