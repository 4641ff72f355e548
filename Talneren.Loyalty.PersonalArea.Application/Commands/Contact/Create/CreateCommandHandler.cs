/*
 * Registers a new loyalty contact after a fixed chain of checks, each returning a failure code as
 * soon as it fails: blacklisted email or phone, unknown brand, non-unique external ids, an
 * existing contact found by FindContact from id, phone and email, unknown shop, and an unknown or
 * already attached card. Only when every check passes does it build the contact, link the optional
 * card, record ContactCreated and, with a card, CardUpdated, and save once. The private helpers
 * build the integration events and load shops and cards from storage.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.PersonalArea.Application.Services.CreateSubscriptions;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using Gender = Talneren.Loyalty.PersonalArea.Domain.Gender;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Create
{
    /// <summary>
    /// Обработчик команды <see cref="CreateCommand"/>
    /// </summary>
    public class CreateCommandHandler : ICommandHandler<CreateCommand, Result<ContactIdsDto>>
    {
        private readonly IStorage _storage;
        private readonly IContactStorage _contactStorage;
        private readonly IBrandStorage _brandStorage;
        private readonly ICreateSubscriptionsService _createSubscriptionsService;

        public CreateCommandHandler(IStorage storage, IContactStorage contactStorage, IBrandStorage brandStorage,
            ICreateSubscriptionsService createSubscriptionsService)
        {
            _storage = storage;
            _contactStorage = contactStorage;
            _brandStorage = brandStorage;
            _createSubscriptionsService = createSubscriptionsService;
        }

        /// <inheritdoc />
        public Result<ContactIdsDto> Handle(CreateCommand command)
        {
            // Email and phone are normalised first, so the blacklist checks, the duplicate lookup
            // and the stored contact all use the same forms.
            var convertedEmail = EmailConverter.ConvertEmail(command.Contact.Email);
            string convertedPhone = null;

            if (command.Contact.Phone != null)
                convertedPhone = PhoneConverter.ConvertToUniversalFormat(command.Contact.Phone);

            // Both lists are checked before failing so the combined case is reported: both listed
            // gives phone_and_email_in_blacklist, only the email gives email_in_blacklist, only
            // the phone gives phone_in_blacklist.
            var emailExists = IsEmailInBlackList(convertedEmail);
            var phoneExists = IsPhoneInBlackList(convertedPhone);

            if (emailExists && phoneExists)
                return Result<ContactIdsDto>.Fail("phone_and_email_in_blacklist");

            if (emailExists)
                return Result<ContactIdsDto>.Fail("email_in_blacklist");

            if (phoneExists)
                return Result<ContactIdsDto>.Fail("phone_in_blacklist");

            var brand = _brandStorage.GetByCode(command.Contact.BrandCode);
            if (brand == null)
                return Result<ContactIdsDto>.Fail("brand_not_found");

            // Null Ids stays null; the uniqueness check below runs only for a non-empty list, so
            // no ids or an empty map skips it.
            var externalIds = command.Contact.Ids?.Select(i => new Domain.ExternalId(i.Key, i.Value)).ToList();

            if (externalIds != null && externalIds.Count > 0 && !_contactStorage.CheckUniqueExternalIds(externalIds))
                return Result<ContactIdsDto>.Fail("external_ids_is_not_unique");

            // Passes Guid.Empty for the loyalty id and null for card number and extra ids, since a
            // new contact has none of them; the found contact's ids are returned with the failure.
            var existingContact =
                _contactStorage.FindContact(Guid.Empty, command.Contact.Id, null, convertedPhone, convertedEmail, brand, null);

            if (existingContact != null)
                return Result<ContactIdsDto>.Fail("contact_already_exists", new ContactIdsDto
                {
                    Id = existingContact.ExternalId,
                    LoyaltyId = existingContact.Id
                });

            Shop shop = null;
            
            // Shop and card are optional: an empty code skips the lookup, but a code that matches
            // nothing fails the request.
            if (!string.IsNullOrEmpty(command.ShopCode))
            {
                shop = GetShop(command.ShopCode);
                if (shop == null)
                    return Result<ContactIdsDto>.Fail("shop_not_found");
            }

            Domain.Card card = null;

            if (!string.IsNullOrEmpty(command.Card))
            {
                card = GetCard(command.Card);
                if (card == null)
                    return Result<ContactIdsDto>.Fail("card_not_found");

                // A card linked to any contact is refused, so an attached card is never moved to
                // the new contact.
                if (card.Contact != null)
                    return Result<ContactIdsDto>.Fail("card_is_already_attached");
            }
            
            var subscriptions = _createSubscriptionsService.CreateSubscriptions(command.Contact.Subscriptions);

            // Gender is cast numerically from the request enum to the domain enum, so their values
            // must match.
            var contact = new Domain.Contact(Guid.NewGuid(),
                command.Contact.Id,
                new Name(command.Contact.FirstName, command.Contact.Surname, command.Contact.MiddleName),
                convertedEmail,
                convertedPhone,
                new ContactAddress(command.Contact.Country, command.Contact.City, command.Contact.Address),
                brand,
                command.Contact.CustomFields,
                subscriptions,
                shop,
                command.Date,
                (Gender?) command.Contact.Gender,
                command.Contact.Birthday,
                externalIds);


            // The contact is added before the card is linked and before the events are built, and
            // nothing is written until SaveChanges at the end.
            _storage.Contact.Add(contact);

            if (card != null)
                card.AssignContact(contact);

            var contactCreatedEvent = CreateEvent(contact);
            _storage.SaveEvent("ContactCreated", contactCreatedEvent);

            // CardUpdated is recorded only when a card was linked, after ContactCreated.
            if (card != null)
            {
                var cardUpdatedEvent = CreateCardUpdatedEvent(card);
                _storage.SaveEvent("CardUpdated", cardUpdatedEvent);
            }

            // Single save for the contact, the card link and the recorded events.
            _storage.SaveChanges();

            // Phone is the normalised value and Ids echoes the request's map rather than values
            // read back from storage.
            return Result<ContactIdsDto>.Success(new ContactIdsDto
            {
                Id = contact.ExternalId,
                LoyaltyId = contact.Id,
                Phone = contact.Phone,
                Ids = command.Contact.Ids
            });
        }

        /// <summary>
        /// Null or empty input is never blacklisted, so a request without a phone passes this
        /// check; the email check below follows the same rule.
        /// </summary>
        private bool IsPhoneInBlackList(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return false;

            return _storage.PhoneBlackList.Any(i => i.Phone == phone);
        }

        private bool IsEmailInBlackList(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            return _storage.EmailBlackList.Any(i => i.Email == email);
        }


        /// <summary>
        /// Called only after AssignContact, since it reads card.Contact.Id; State is cast
        /// numerically, so the domain and integration CardState values must line up.
        /// </summary>
        private static CardUpdatedEvent CreateCardUpdatedEvent(Domain.Card card)
        {
            var cardUpdatedEvent = new CardUpdatedEvent
            {
                RecordId = card.Id,
                CardId = card.Id,
                ContactId = card.Contact.Id,
                Number = card.Number,
                State = (Talneren.Loyalty.IntegrationEvents.Card.CardState)card.State
            };

            return cardUpdatedEvent;
        }

        /// <summary>
        /// Copies the contact into the integration event; enums are cast by number, a missing shop
        /// gives Guid.Empty for RegistrationShopId and a subscription without a reason gives a null
        /// UnsubscribeReasonId.
        /// </summary>
        private static ContactCreatedEvent CreateEvent(Domain.Contact contact)
        {
            var contactCreatedEvent = new ContactCreatedEvent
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
                Subscriptions = contact.Subscriptions
                    .Select(s => new Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionDto
                    {
                        Id = s.Id,
                        Channel = (Talneren.Loyalty.IntegrationEvents.Contact.Channel)s.Channel,
                        Status = (Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionStatus)s.Status,
                        TypeId = s.TypeId,
                        Category = s.Category,
                        Source = s.Source,
                        UnsubscribeReasonId = s.Reason?.Id
                    })
                    .ToList(),
                BrandId = contact.Brand.Id,
                CustomFields = contact.CustomFields,
                RegistrationShopId = contact.RegistrationPlace?.Id ?? Guid.Empty,
                ExternalIds = contact.ExternalIds.Select(i => new Talneren.Loyalty.IntegrationEvents.Contact.ExternalId{ Name = i.Name, Value = i.Value}).ToList(),
            };

            return contactCreatedEvent;
        }

        /// <summary>
        /// Exact match on Code; returns null when no shop has it.
        /// </summary>
        private Shop GetShop(string shopCode)
        {
            return _storage.Shop.FirstOrDefault(s => s.Code == shopCode);
        }
        
        private Domain.Card GetCard(string number)
        {
            // Include loads each card's Contact so the caller can see whether the card is already
            // attached.
            return _storage.Card.Include(c => c.Contact).FirstOrDefault(c => c.Number == number);
        }
    }
}
