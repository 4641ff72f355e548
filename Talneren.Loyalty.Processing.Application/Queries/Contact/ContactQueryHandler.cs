/*
 * Answers a phone query by normalizing the number and reading the first matching contact from
 * storage into a ContactDto.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.Services.LoyaltyProgramConfiguration;

namespace Talneren.Loyalty.Processing.Application.Queries.Contact
{
    public class ContactQueryHandler : IQueryHandler<ContactByPhoneQuery, ContactDto>
    {
        private readonly IStorage _storage;

        public ContactQueryHandler(IStorage storage)
        {
            _storage = storage;
        }

        public ContactDto Ask(ContactByPhoneQuery query)
        {
            // Keeps only the digits and turns an 11-digit number starting with 8 into one starting
            // with 7, so input 8 (900) 123-45-67 is compared as 79001234567.
            var phone = PhoneConverter.ConvertToUniversalFormat(query.Phone);

            // Untracked read that returns null when nothing matches, and a contact without an
            // account gets Guid.Empty. MobilePhone echoes the caller's input as typed, not the
            // normalized value.
            return _storage
                .Contact.AsNoTracking()
                .Where(c => c.Phone == phone)
                .Select(c => new ContactDto
                {
                    Id = c.Id,
                    Name = c.Name,
                    AccountId = c.Account != null ? c.Account.Id : Guid.Empty,
                    MobilePhone = query.Phone
                })
                .FirstOrDefault();
        }
    }
}
