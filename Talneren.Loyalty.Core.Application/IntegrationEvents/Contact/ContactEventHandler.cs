/*
 * Applies contact integration events to the loyalty store through IStorage by creating, updating,
 * merging and deleting contact records and their subscriptions. The create and update handlers
 * first resolve a record id, then either patch the stored contact or build a new one. Each handler
 * ends with one SaveChanges call for all its changes. Subscription and custom-field changes go
 * through shared helpers that look up subscription types and unsubscribe reasons in storage before
 * attaching them. A merge moves purchases, bonus charges, bonus expenses, cards, promo codes and
 * contact events onto the golden record, then removes each merged contact.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;
using Talneren.Loyalty.Core.DB.Service;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Events;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Contact;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Contact
{
    public class ContactEventHandler : IIntegrationEventHandler<ContactCreatedEvent>, 
                                       IIntegrationEventHandler<ContactUpdatedEvent>, 
                                       IIntegrationEventHandler<ContactSubscriptionsUpdatedEvent>, 
                                       IIntegrationEventHandler<ContactMergedEvent>,
                                       IIntegrationEventHandler<ContactDeletedEvent>
    {
        private readonly IStorage _storage;


        public ContactEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ContactCreatedEvent @event)
        {
            // An empty RecordId falls back to ContactId. For example, RecordId = Guid.Empty with
            // ContactId = X looks up X, and if X is not found it creates a contact with id X.
            Guid recordId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;

            var contact = _storage.Contact.Find(recordId);
            // A repeated create event for an existing contact only merges custom fields. Name,
            // email, phone, subscriptions and the other fields keep their stored values.
            if (contact != null)
            {
                UpdateCustomFields(contact, @event.CustomFields);
                _storage.SaveChanges();
                return;
            }
            var subscriptions = CreateSubscriptions(@event.Subscriptions);
            // If no shop or brand matches the id, the Find result is passed to the constructor as
            // it is.
            var shop = GetShop(@event.RegistrationShopId);
            var brand = GetBrand(@event.BrandId);

            contact = new DB.Model.Contact(
                recordId,
                @event.ExternalId,
                new Name(@event.FirstName, @event.Surname, @event.MiddleName),
                EmailConverter.ConvertEmail(@event.Email), 
                PhoneConverter.ConvertToUniversalFormat(@event.Phone),
                new ContactAddress(@event.Country, @event.City, @event.Address),
                brand,
                @event.CustomFields,
                subscriptions,
                shop,
                @event.RegistrationDate,
                (DB.Enums.Gender?)@event.Gender,
                @event.Birthday,
                ConvertExternalIds(@event.ExternalIds));

            _storage.Contact.Add(contact);
            _storage.SaveChanges();
        }

        /// <summary>
        /// A null list stays null here rather than becoming empty, unlike CreateSubscriptions.
        /// </summary>
        private static IList<DB.Model.ExternalId> ConvertExternalIds(IList<Talneren.Loyalty.IntegrationEvents.Contact.ExternalId> ids)
        {
            if (ids == null)
            {
                return null;
            }

            return ids.Select(e => new DB.Model.ExternalId(e.Name, e.Value)).ToList();
        }

        private DB.Model.Shop GetShop(Guid shopId)
        {
            return _storage.Shop.Find(shopId);
        }
        private DB.Model.Brand GetBrand(Guid brandId)
        {
            return _storage.Brand.Find(brandId);
        }

        /// <summary>
        /// A null list yields an empty list. Each DTO gets its type and optional unsubscribe reason
        /// looked up by id, and Channel and Status are cast to the DB enums by numeric value.
        /// </summary>
        private IList<Subscription> CreateSubscriptions(List<SubscriptionDto> subscriptions)
        {
            if (subscriptions == null)
            {
                return new List<Subscription>();
            }

            return subscriptions.Select(s =>
            {
                var type = _storage.SubscriptionType.Find(s.TypeId);
                DB.Model.UnsubscribeReason reason = null;
                if (s.UnsubscribeReasonId.HasValue)
                {
                    reason = _storage.UnsubscribeReason.Find(s.UnsubscribeReasonId.Value);
                }
                return new Subscription(s.Id, (DB.Enums.Channel)s.Channel, (DB.Enums.SubscriptionStatus)s.Status, s.Category, s.Source, type, reason);
            }).ToList();
        }

        public void Handle(ContactUpdatedEvent @event)
        {
            Guid recordId = @event.RecordId != Guid.Empty
                                ? @event.RecordId
                                : @event.ContactId;


            var contact = _storage.Contact.Find(recordId);
            // Email, phone and brand are computed before the branch because both the update path
            // and the create path use them.
            var email = EmailConverter.ConvertEmail(@event.Email);
            var phone = PhoneConverter.ConvertToUniversalFormat(@event.Phone);
            var brand = GetBrand(@event.BrandId);

            // For an existing contact, name, phone, email, address, birthday, gender and brand are
            // overwritten with the event's values even when those are null. Custom fields and
            // subscriptions change only when the event's collections are non-null.
            if (contact != null)
            {
                contact.Name = new Name(@event.FirstName, @event.Surname, @event.MiddleName);
                contact.Phone = phone;
                contact.Email = email;
                contact.Address = new ContactAddress(@event.Country, @event.City, @event.Address);
                contact.Birthday = @event.Birthday;
                contact.Gender = (DB.Enums.Gender?)@event.Gender;
                contact.Brand = brand;
                UpdateCustomFields(contact, @event.CustomFields);
                UpdateSubscriptions(contact, @event.Subscriptions);
                _storage.SaveChanges();
                return;
            }
            // An update for an unknown contact creates it, as a create event would, but passes
            // null for the external id list.
            var subscriptions = CreateSubscriptions(@event.Subscriptions);
            var shop = GetShop(@event.RegistrationShopId);

            contact = new DB.Model.Contact(
                recordId,
                @event.ExternalId,
                new Name(@event.FirstName, @event.Surname, @event.MiddleName),
                email,
                phone,
                new ContactAddress(@event.Country, @event.City, @event.Address),
                brand,
                @event.CustomFields,
                subscriptions,
                shop,
                @event.RegistrationDate,
                (DB.Enums.Gender?)@event.Gender,
                @event.Birthday,
                null);

            _storage.Contact.Add(contact);
            _storage.SaveChanges();
        }

        /// <summary>
        /// If the contact is not found, this handler neither creates a contact nor saves anything.
        /// </summary>
        public void Handle(ContactSubscriptionsUpdatedEvent @event)
        {   
            Guid recordId = @event.RecordId != Guid.Empty
                                ? @event.RecordId
                                : @event.ContactId;

            var contact = _storage.Contact.Find(recordId);
            if (contact != null)
            {
                UpdateSubscriptions(contact, @event.Subscriptions);
                _storage.SaveChanges();
            }
        }

        /// <summary>
        /// Rebuilds the contact's subscription list from the event, matching entries by Id. Matched
        /// entities are updated in place, unmatched DTOs become new entities, and stored
        /// subscriptions missing from the event are dropped. For example, stored {A, B} and event
        /// {B, C} give {B updated, C new}. A null list leaves the subscriptions unchanged.
        /// </summary>
        private void UpdateSubscriptions(DB.Model.Contact contact, List<SubscriptionDto> subscriptions)
        {
            if (subscriptions != null)
            {
                // The 5 is only the starting capacity, and the list grows past it as needed.
                var newSubscriptions = new List<Subscription>(5);

                foreach (var subscription in subscriptions)
                {
                    var subscriptionEntity = contact.Subscriptions.FirstOrDefault(s => s.Id == subscription.Id);
                    var type = _storage.SubscriptionType.Find(subscription.TypeId);
                    DB.Model.UnsubscribeReason reason = null;
                    if (subscription.UnsubscribeReasonId.HasValue)
                    {
                        reason = _storage.UnsubscribeReason.Find(subscription.UnsubscribeReasonId.Value);
                    }

                    if (subscriptionEntity != null)
                    {
                        subscriptionEntity.Channel = (DB.Enums.Channel)subscription.Channel;
                        subscriptionEntity.Status = (DB.Enums.SubscriptionStatus)subscription.Status;
                        subscriptionEntity.Category = subscription.Category;
                        subscriptionEntity.Source = subscription.Source;
                        subscriptionEntity.Type = type;
                        subscriptionEntity.Reason = reason;
                    }
                    else
                    {
                        subscriptionEntity = new Subscription(subscription.Id, (DB.Enums.Channel)subscription.Channel, (DB.Enums.SubscriptionStatus)subscription.Status, subscription.Category, subscription.Source, type, reason);
                    }

                    newSubscriptions.Add(subscriptionEntity);
                }

                contact.Subscriptions = newSubscriptions;
            }
        }

        /// <summary>
        /// Incoming values win for shared keys, and stored keys missing from the event are copied
        /// into the incoming dictionary. For example, stored {a:1, b:2} and event {b:3} give {b:3,
        /// a:1}. A null incoming dictionary leaves the fields untouched.
        /// </summary>
        private static void UpdateCustomFields(DB.Model.Contact contact, Dictionary<string, object> customFields)
        {
            if (customFields != null)
            {
                if (contact.CustomFields != null)
                {
                    foreach (var (key, value) in contact.CustomFields)
                    {
                        if (!customFields.ContainsKey(key))
                        {
                            // This writes into the caller's dictionary, so the event's
                            // CustomFields object itself is modified.
                            customFields[key] = value;
                        }

                    }
                }

                // The contact takes the event's dictionary instance itself, not a copy.
                contact.CustomFields = customFields;
            }
        }


        /// <summary>
        /// If the golden record is missing, the whole merge is ignored and the merged contacts stay
        /// in place.
        /// </summary>
        public void Handle(ContactMergedEvent @event)
        {
            var goldenContact = _storage.Contact.FirstOrDefault(c => c.Id == @event.GoldenRecordId);
            if (goldenContact == null)
            {
                return;
            }

            // Merge ids with no stored contact are skipped.
            foreach (var contactId in @event.MergeRecordIds)
            {
                var contact = _storage.Contact.FirstOrDefault(x => x.Id == contactId);

                if (contact != null)
                {
                    // Each related entity is repointed to the golden contact before the merged
                    // contact is removed, so it stays attached to a remaining contact.
                    foreach (var purchase in _storage.Purchase.Where(x => x.Contact.Id == contactId)) 
                        purchase.UpdateContact(goldenContact);

                    foreach (var bonusCharge in _storage.BonusCharge.Where(x => x.Contact.Id == contactId)) 
                        bonusCharge.UpdateContact(goldenContact);

                    foreach (var bonusExpense in _storage.BonusExpense.Where(x => x.Contact.Id == contactId)) 
                        bonusExpense.UpdateContact(goldenContact);

                    foreach (var card in _storage.Card.Where(x => x.Contact.Id == contactId)) 
                        card.UpdateContact(goldenContact);

                    foreach (var promoCode in _storage.PromoCode.Where(x => x.Contact.Id == contactId)) 
                        promoCode.UpdateContact(goldenContact);

                    foreach (var contactEvent in _storage.ContactEvent.Where(x => x.Contact.Id == contactId)) 
                        contactEvent.UpdateContact(goldenContact);

                    _storage.Contact.Remove(contact);
                }
            }

            // One SaveChanges call commits every reassignment and removal together.
            _storage.SaveChanges();
        }

        public void Handle(ContactDeletedEvent @event)
        {
            // The lookup uses only RecordId, with no ContactId fallback, unlike the other
            // handlers. An unknown id is ignored and nothing is saved.
            var contact = _storage.Contact.FirstOrDefault(i => i.Id == @event.RecordId);
            if (contact != null)
            {
                _storage.Contact.Remove(contact);
                _storage.SaveChanges();
            }
        }
    }
}
