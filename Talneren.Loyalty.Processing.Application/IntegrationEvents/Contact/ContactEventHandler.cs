/*
 * Mirrors contacts from integration events and keeps dependent records consistent when contacts
 * merge or are deleted. Created and updated events normalise the phone with PhoneConverter and
 * resolve the brand by id. A merge moves purchases, bonus charges, bonus expenses, cards and promo
 * codes from each merged contact onto a golden record before deleting that contact. Deletion first
 * drops the contact's segment memberships. Created events are skipped for an id already stored,
 * and updated events insert a missing contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Application.Services;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Contact
{
    public class ContactEventHandler : IIntegrationEventHandler<ContactCreatedEvent>, IIntegrationEventHandler<ContactUpdatedEvent>,
        IIntegrationEventHandler<ContactMergedEvent>, IIntegrationEventHandler<ContactDeletedEvent>
    {
        private readonly IStorage _storage;
        
        public ContactEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ContactCreatedEvent @event)
        {
            if (_storage.Contact.Any(c => c.Id == @event.ContactId))
            {
                return;
            }
            
            string phone = null;
            // A null or empty phone stays null, and only non-empty values are converted to the
            // universal format.
            if (!string.IsNullOrEmpty(@event.Phone))
            {
                phone = PhoneConverter.ConvertToUniversalFormat(@event.Phone);
            }
            
            // When the brand id is not in storage, a new Brand is built with that id, the id's
            // string form as its code, no SMS sender or template, and cash-box SMS turned off.
            var brand = _storage.Brand.FirstOrDefault(b => b.Id == @event.BrandId) ?? 
                        new Domain.Brand(@event.BrandId, @event.BrandId.ToString(), null, null, false);

            var item = new Domain.Contact(@event.ContactId, @event.Name, phone, brand, ConvertExternalIds(@event.ExternalIds));
            _storage.Contact.Add(item);
            _storage.SaveChanges();
        }

        /// <summary>
        /// Maps event external ids to domain ones, one to one and in order; a null list is passed
        /// on as null rather than as an empty list.
        /// </summary>
        private static IList<Domain.ExternalId> ConvertExternalIds(IList<Talneren.Loyalty.IntegrationEvents.Contact.ExternalId> ids)
        {
            if (ids == null)
            {
                return null;
            }

            return ids.Select(e => new Domain.ExternalId(e.Name, e.Value)).ToList();
        }

        public void Handle(ContactMergedEvent @event)
        {
            var goldenRecord = _storage.Contact.FirstOrDefault(c => c.Id == @event.GoldenRecordId);

            // Without the golden record, nothing is moved or deleted and no save is made.
            if (goldenRecord == null)
            {
                return;
            }

            foreach (var contactId in @event.MergeRecordIds)
            {
                var contact = _storage.Contact.FirstOrDefault(x => x.Id == contactId);

                if (contact == null)
                {
                    // Merge ids not found in storage are skipped, so a repeated or partly applied
                    // merge can still run.
                    continue;
                }
                
                var purchases = _storage.Purchase.Where(x => x.Contact.Id == contact.Id);

                foreach (var purchase in purchases)
                {
                    purchase.UpdateContact(goldenRecord);
                }

                var bonusCharges = _storage.BonusCharge.Where(x => x.Contact.Id == contact.Id);

                foreach (var bonusCharge in bonusCharges)
                {
                    bonusCharge.UpdateContact(goldenRecord);
                }
                
                var bonusExpenses = _storage.BonusExpense.Where(x => x.Contact.Id == contact.Id);

                foreach (var bonusExpense in bonusExpenses)
                {
                    bonusExpense.UpdateContact(goldenRecord);
                }
                
                var cards = _storage.Card.Where(x => x.Contact.Id == contact.Id);

                foreach (var card in cards)
                {
                    card.UpdateContact(goldenRecord);
                }
                
                var promoCodes = _storage.PromoCode.Where(x => x.Contact.Id == contact.Id);

                foreach (var promoCode in promoCodes)
                {
                    promoCode.UpdateContact(goldenRecord);
                }
                
                // Segment memberships are removed rather than moved, so the golden record keeps
                // only its own segments.
                var contactInSegments = _storage.ContactInSegment.Where(x => x.ContactId == contact.Id);

                foreach (var contactInSegment in contactInSegments)
                {
                    _storage.ContactInSegment.Remove(contactInSegment);
                }

                _storage.Contact.Remove(contact);
            }

            // This single call writes every reassignment and removal for all merged contacts.
            _storage.SaveChanges();
        }

        public void Handle(ContactUpdatedEvent @event)
        {
            var item = _storage.Contact.FirstOrDefault(c => c.Id == @event.ContactId);

            string phone = null;
            if (!string.IsNullOrEmpty(@event.Phone))
            {
                phone = PhoneConverter.ConvertToUniversalFormat(@event.Phone);
            }

            // With no matching brand this is null, and the update below assigns null to the
            // contact's Brand.
            var brand = _storage.Brand.FirstOrDefault(b => b.Id == @event.BrandId);

            if (item != null)
            {
                // The update path builds the name from first name, surname and middle name, while
                // the insert path below passes the event's Name and no external ids.
                item.Name = new Domain.Name(@event.FirstName, @event.Surname, @event.MiddleName);
                item.Phone = phone;
                item.Brand = brand;

                _storage.SaveChanges();
            }
            else
            {
                item = new Domain.Contact(@event.ContactId, @event.Name, phone, brand, null);
                _storage.Contact.Add(item);
                _storage.SaveChanges();
            }
        }

        public void Handle(ContactDeletedEvent @event)
        {
            var item = _storage.Contact.FirstOrDefault(i => i.Id == @event.RecordId);
            if (item != null)
            {
                // Memberships are removed before the contact, so the same SaveChanges call saves
                // both deletions.
                DeleteContactIdFromSegments(item.Id);
                
                _storage.Contact.Remove(item);
                _storage.SaveChanges();
            }
        }

        private void DeleteContactIdFromSegments(Guid contactId)
        {
            var items = _storage.ContactInSegment.Where(c => c.ContactId == contactId);
            
            _storage.ContactInSegment.RemoveRange(items);
        }
    }
}
