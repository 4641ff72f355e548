/*
 * Finds the loyalty contact that a request's client data refers to, trying one identifier per call
 * in a fixed order: external ids, then contact id, then card number, then mobile phone within the
 * given brand. GetContact only reads, with tracking turned off. GetOrCreateContact uses tracked
 * queries and, on the phone route alone, adds a new contact and a ContactCreated event when none
 * matches. Both report failure through Result with the codes card_blocked and client_not_found.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public class ContactService : IContactService
    {
        private readonly IStorage _storage;

        public ContactService(IStorage storage)
        {
            _storage = storage;
        }

        public Result<Contact> GetContact(ClientInfoDto client, Brand brand)
        {
            // Untracked, so the returned contact is a detached snapshot and changes to it are not
            // tracked by the storage.
            var query = _storage.Contact.AsNoTracking();
            Contact contact = null;
            // Only the first identifier present is tried. If that lookup misses, later fields such
            // as CardNumber are not consulted and the result is client_not_found.
            if (client.Ids != null && client.Ids.Count > 0)
            {
                // When several external ids are supplied, only the first enumerated pair is
                // matched.
                var (name, value) = client.Ids.First();
                contact = query.FirstOrDefault(c => c.ExternalIds.Any(e => e.Name == name && e.Value == value));
            }
            else if (client.Id.HasValue)
            {
                contact = query.FirstOrDefault(c => c.Id == client.Id.Value);
            }
            else if (!string.IsNullOrEmpty(client.CardNumber))
            {
                var card = _storage.Card.AsNoTracking().Include(c => c.Contact).FirstOrDefault(c => c.Number == client.CardNumber);
                if (card != null)
                {
                    // A blocked card fails with its own code even though its contact exists; an
                    // unknown card number falls through to client_not_found.
                    if (card.State == CardState.Blocked)
                    {
                        return Result.Fail<Contact>("card_blocked");
                    }

                    contact = card.Contact;
                }
            }
            else if (!string.IsNullOrEmpty(client.MobilePhone))
            {
                // The lookup uses the normalized form, so an input of 8 (912) 345-67-89 is
                // searched as 79123456789; contacts created below store that same form.
                var phone = PhoneConverter.ConvertToUniversalFormat(client.MobilePhone);
                contact = query.FirstOrDefault(c=>c.Phone == phone && c.Brand.Id == brand.Id);
            }

            if (contact == null)
            {
                return Result.Fail<Contact>("client_not_found");
            }

            return contact;
        }

        public Result<Contact> GetOrCreateContact(ClientInfoDto client, Brand brand, Shop shop)
        {
            // Unlike GetContact this query is tracked, so the storage tracks changes to the
            // contact that is returned.
            var query = _storage.Contact;
            Contact contact = null;
            if (client.Ids != null && client.Ids.Count > 0)
            {
                var (name, value) = client.Ids.First();
                contact = query.FirstOrDefault(c => c.ExternalIds.Any(e => e.Name == name && e.Value == value));
            }
            else if (client.Id.HasValue)
            {
                contact = query.FirstOrDefault(c => c.Id == client.Id.Value);
            }
            else if (!string.IsNullOrEmpty(client.CardNumber))
            {
                var card = _storage.Card.Include(c => c.Contact).FirstOrDefault(c => c.Number == client.CardNumber);
                if (card != null)
                {
                    if (card.State == CardState.Blocked)
                    {
                        return Result.Fail<Contact>("card_blocked");
                    }

                    contact = card.Contact;
                }
            }
            else if (!string.IsNullOrEmpty(client.MobilePhone))
            {
                var phone = PhoneConverter.ConvertToUniversalFormat(client.MobilePhone);
                contact = query.FirstOrDefault(c=>c.Phone == phone && c.Brand.Id == brand.Id);
                // Only the phone route creates a contact; the other routes fail with
                // client_not_found when nothing matches.
                if (contact == null)
                {
                    // The brand is attached before the contact is added, so the storage treats it
                    // as an existing entity and does not queue it for insertion along with the new
                    // contact.
                    _storage.Brand.Attach(brand);
                    contact = new Contact(Guid.NewGuid(), client.Name, phone, brand);
                    _storage.Contact.Add(contact);
                    string firstName = null,
                        surname = null,
                        middleName = null;
                    // Names are split on single spaces and read surname first. "A B C" gives
                    // surname A, first name B and middle name C. A single word becomes only the
                    // first name, and words after the third are ignored.
                    if (!string.IsNullOrEmpty(client.Name))
                    {
                        var names = client.Name.Trim().Split(" ");
                        if (names.Length > 0)
                        {
                            firstName = names[0];
                            if (names.Length > 1)
                            {
                                surname = names[0];
                                firstName = names[1];
                                if (names.Length > 2)
                                {
                                    middleName = names[2];
                                }
                            }
                        }
                    }

                    var ev = new Talneren.Loyalty.IntegrationEvents.Contact.ContactCreatedEvent
                    {
                        ContactId = contact.Id,
                        RegistrationShopId = shop.Id,
                        RegistrationDate = DateTime.UtcNow,
                        BrandId = brand.Id,
                        Phone = contact.Phone,
                        Name = contact.GetNameString(),
                        FirstName = firstName,
                        Surname = surname,
                        MiddleName = middleName
                    };
                    _storage.SaveEvent("ContactCreated", ev);
                }
            }

            if (contact == null)
            {
                return Result.Fail<Contact>("client_not_found");
            }

            return contact;
        }
    }
}
