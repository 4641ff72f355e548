/*
 * Projects contact integration events onto the local contact store. Both create and update act as
 * upserts. A create for a known id only merges custom fields, while an update overwrites profile
 * fields and rebuilds subscriptions, and either one inserts a new contact when none exists.
 * Subscription DTOs become domain subscriptions by looking up their type and optional unsubscribe
 * reason in storage. A merge moves dependent records from each merged contact to the golden one,
 * removes the merged contacts and saves once at the end.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.Contact
{
    public class ContactEventHandler : IIntegrationEventHandler<ContactCreatedEvent>,
        IIntegrationEventHandler<ContactUpdatedEvent>, IIntegrationEventHandler<ContactSubscriptionsUpdatedEvent>, IIntegrationEventHandler<ContactMergedEvent>, IIntegrationEventHandler<ContactDeletedEvent>
    {
        private readonly IStorage _storage;

        public ContactEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ContactCreatedEvent @event)
        {
            // RecordId takes precedence; ContactId is the fallback when RecordId is Guid.Empty.
            var contactId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;
            var currentContact = _storage.Contact.Find(contactId);

            // A create for a contact that already exists does not overwrite its profile; only the
            // event's custom fields are merged in.
            if (currentContact != null)
            {
                UpdateCustomFields(currentContact, @event.CustomFields);

                _storage.SaveChanges();
                return;
            }

            var subscriptions = CreateSubscriptions(@event.Subscriptions);

            // Shop and brand are looked up by id in storage and handed to the new contact as
            // stored entities.
            var registrationShop = GetShop(@event.RegistrationShopId);
            var brand = GetBrand(@event.BrandId);

            // Email and phone are normalized through the shared converters before they are stored.
            var email = EmailConverter.ConvertEmail(@event.Email);

            var contact = new Domain.Contact(contactId, @event.ExternalId,
                new Name(@event.FirstName, @event.Surname, @event.MiddleName), email,
                PhoneConverter.ConvertToUniversalFormat(@event.Phone),
                new ContactAddress(@event.Country, @event.City, @event.Address),
                brand, @event.CustomFields, subscriptions,
                registrationShop, @event.RegistrationDate, (Domain.Gender?)@event.Gender, @event.Birthday, ConvertExternalIds(@event.ExternalIds));

            _storage.Contact.Add(contact);

            _storage.SaveChanges();
        }

        /// <summary>
        /// Maps event external ids to domain ExternalId pairs by name and value; null input yields
        /// null rather than an empty list.
        /// </summary>
        private static IList<Domain.ExternalId> ConvertExternalIds(IList<Talneren.Loyalty.IntegrationEvents.Contact.ExternalId> ids)
        {
            if (ids == null)
            {
                return null;
            }

            return ids.Select(e => new Domain.ExternalId(e.Name, e.Value)).ToList();
        }

        private Domain.Shop GetShop(Guid shopId)
        {
            return _storage.Shop.Find(shopId);
        }

        private Domain.Brand GetBrand(Guid brandId)
        {
            return _storage.Brand.Find(brandId);
        }

        /// <summary>
        /// Null input yields an empty list, so a contact built from this result gets a non-null
        /// subscription collection.
        /// </summary>
        private IList<Subscription> CreateSubscriptions(List<SubscriptionDto> subscriptions)
        {
            if (subscriptions == null)
            {
                return new List<Subscription>();
            }

            return subscriptions
                .Select(CreateSubscription)
                .ToList();
        }

        public void Handle(ContactUpdatedEvent @event)
        {
            var contactId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;
            var email = EmailConverter.ConvertEmail(@event.Email);

            var contact = _storage.Contact.Find(contactId);
            var phone = PhoneConverter.ConvertToUniversalFormat(@event.Phone);
            var brand = GetBrand(@event.BrandId);

            if (contact != null)
            {
                // Name, address, phone, email, birthday, gender and brand are replaced wholesale,
                // nulls from the event included, while registration shop, registration date and
                // external ids keep their stored values.
                contact.Name = new Name(@event.FirstName, @event.Surname, @event.MiddleName);
                contact.Phone = phone;
                contact.Email = email;
                contact.Address = new ContactAddress(@event.Country, @event.City, @event.Address);
                contact.Birthday = @event.Birthday;
                contact.Gender = (Domain.Gender?)@event.Gender;
                contact.Brand = brand;

                UpdateCustomFields(contact, @event.CustomFields);
                UpdateSubscriptions(contact, @event.Subscriptions);

                _storage.SaveChanges();
                return;
            }

            // This is the fallback insert for an update that arrives for an unknown contact;
            // external ids are passed as null here.
            var subscriptions = CreateSubscriptions(@event.Subscriptions);
            var registrationShop = GetShop(@event.RegistrationShopId);

            contact = new Domain.Contact(contactId, @event.ExternalId,
                new Name(@event.FirstName, @event.Surname, @event.MiddleName), email,
                phone,
                new ContactAddress(@event.Country, @event.City, @event.Address),
                brand, @event.CustomFields, subscriptions,
                registrationShop, @event.RegistrationDate, (Domain.Gender?)@event.Gender, @event.Birthday, null);

            _storage.Contact.Add(contact);

            _storage.SaveChanges();
        }

        public void Handle(ContactSubscriptionsUpdatedEvent @event)
        {
            // Only existing contacts are touched; an event for an unknown id is dropped without
            // saving.
            var contactId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;
            var contact = _storage.Contact.Find(contactId);
            if (contact != null)
            {
                UpdateSubscriptions(contact, @event.Subscriptions);

                _storage.SaveChanges();
            }
        }

        /// <summary>
        /// Rebuilds the subscription list from the event. A stored subscription with a matching Id
        /// is updated in place, any other entry becomes a new Subscription, and stored
        /// subscriptions missing from the event drop out. A null list leaves the subscriptions
        /// unchanged, while an empty list clears them. Example: stored {A,B} and event {B,C} give
        /// [B updated, C new], and A is gone.
        /// </summary>
        private void UpdateSubscriptions(Domain.Contact contact, List<SubscriptionDto> subscriptions)
        {
            if (subscriptions != null)
            {
                // Five is only the starting capacity; the list grows for longer inputs.
                var newSubscriptions = new List<Subscription>(5);
                foreach (var subscription in subscriptions)
                {
                    var s = contact.Subscriptions.FirstOrDefault(s => s.Id == subscription.Id);
                    // The type and reason are resolved from storage for every entry, whether it
                    // updates a subscription or creates one.
                    var subscriptionType = _storage.SubscriptionType.Find(subscription.TypeId);

                    Domain.Subscriptions.UnsubscribeReason reason = null;
                    if (subscription.UnsubscribeReasonId.HasValue)
                    {
                        reason = _storage.UnsubscribeReason.Find(subscription.UnsubscribeReasonId.Value);
                    }

                    if (s != null)
                    {
                        s.Channel = (Domain.Channel)subscription.Channel;
                        s.Status = (Domain.Subscriptions.SubscriptionStatus)subscription.Status;
                        s.Category = subscription.Category;
                        s.Source = subscription.Source;

                        s.Type = subscriptionType;
                        s.Reason = reason;
                    }
                    else
                    {
                        s = new Subscription(
                            subscription.Id,
                            (Domain.Channel)subscription.Channel,
                            (Domain.Subscriptions.SubscriptionStatus)subscription.Status,
                            subscription.Category,
                            subscription.Source,
                            subscriptionType,
                            reason);
                    }

                    newSubscriptions.Add(s);
                }

                contact.Subscriptions = newSubscriptions;
            }
        }

        /// <summary>
        /// Merges custom fields so that the event's values win. Stored keys absent from the event
        /// are copied into the event's dictionary, which then becomes the contact's. Example:
        /// stored {a:1, b:2} and event {b:3} give {b:3, a:1}. A null event dictionary keeps the
        /// stored fields as they are.
        /// </summary>
        private static void UpdateCustomFields(Domain.Contact contact, Dictionary<string, object> customFields)
        {
            if (customFields != null)
            {
                if (contact.CustomFields != null)
                {
                    foreach (var (key, value) in contact.CustomFields)
                    {
                        if (!customFields.ContainsKey(key))
                        {
                            customFields[key] = value;
                        }
                    }
                }

                contact.CustomFields = customFields;
            }
        }

        public void Handle(ContactMergedEvent @event)
        {
            // If no golden contact is stored, the whole merge is skipped and nothing is saved.
            var goldenContact = _storage.Contact.FirstOrDefault(c => c.Id == @event.GoldenRecordId);
            if (goldenContact == null)
            {
                return;
            }

            foreach (var contactId in @event.MergeRecordIds)
            {
                var contact = _storage.Contact.FirstOrDefault(x => x.Id == contactId);
                // Merged ids not present locally are passed over; the others have their dependent
                // records moved before the contact itself is removed.
                if (contact != null)
                {
                    foreach (var purchase in _storage.Purchase.Where(x => x.Contact.Id == contactId))
                    {
                        purchase.UpdateContact(goldenContact);
                    }

                    foreach (var bonusCharge in _storage.BonusCharge.Where(x => x.Contact.Id == contactId))
                    {
                        bonusCharge.UpdateContact(goldenContact);
                    }

                    foreach (var bonusExpense in _storage.BonusExpense.Where(x => x.Contact.Id == contactId))
                    {
                        bonusExpense.UpdateContact(goldenContact);
                    }

                    foreach (var card in _storage.Card.Where(x => x.Contact.Id == contactId))
                    {
                        card.UpdateContact(goldenContact);
                    }

                    foreach (var promoCode in _storage.PromoCode.Where(x => x.Contact.Id == contactId))
                    {
                        promoCode.UpdateContact(goldenContact);
                    }

                    foreach (var contactEvent in _storage.ContactEvent.Where(x => x.Contact.Id == contactId))
                    {
                        contactEvent.UpdateContact(goldenContact);
                    }

                    // Removal comes after all re-pointing, so none of the six kinds of dependent
                    // records above still references the removed contact.
                    _storage.Contact.Remove(contact);
                }
            }

            // One SaveChanges call commits every re-pointing and removal across all merged
            // contacts.
            _storage.SaveChanges();
        }

        public void Handle(ContactDeletedEvent @event)
        {
            // Deletion matches on RecordId alone and saves only when a contact was found.
            var contact = _storage.Contact.FirstOrDefault(i => i.Id == @event.RecordId);
            if (contact != null)
            {
                _storage.Contact.Remove(contact);

                _storage.SaveChanges();
            }
        }

        /// <summary>
        /// Builds one domain subscription from its DTO. The type is resolved by TypeId, and the
        /// unsubscribe reason only when UnsubscribeReasonId has a value. Channel and Status are
        /// cast to the domain enums by numeric value.
        /// </summary>
        private Subscription CreateSubscription(SubscriptionDto s)
        {
            var subscriptionType = _storage.SubscriptionType.Find(s.TypeId);

            Domain.Subscriptions.UnsubscribeReason reason = null;
            if (s.UnsubscribeReasonId.HasValue)
            {
                reason = _storage.UnsubscribeReason.Find(s.UnsubscribeReasonId.Value);
            }

            return new Subscription(
                s.Id,
                (Domain.Channel)s.Channel,
                (Domain.Subscriptions.SubscriptionStatus)s.Status,
                s.Category,
                s.Source,
                subscriptionType,
                reason);
        }
    }
}
