/*
 * Answers a card-number query by projecting the matching card from storage into a CardDto with a
 * reduced contact view.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.Queries.Contact;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Queries.Card
{
    public class CardQueryHandler : IQueryHandler<CardByNumberQuery, CardDto>
    {
        private readonly IStorage _storage;

        public CardQueryHandler(IStorage storage)
        {
            _storage = storage;
        }

        public CardDto Ask(CardByNumberQuery query)
        {
            // Runs as one untracked read that returns null when no card matches. A missing contact
            // becomes null, and a contact without an account gets Guid.Empty. The contact's Id is
            // never set here, so it keeps the default Guid.Empty.
            return _storage.Card.AsNoTracking().Where(c => c.Number == query.Number)
                .Select(c => new CardDto
                {
                    State = c.State,
                    Contact = c.Contact == null ? null : new ContactDto
                    {
                        Name = c.Contact.Name,
                        AccountId = c.Contact.Account == null ? Guid.Empty : c.Contact.Account.Id,
                        MobilePhone = c.Contact.Phone
                    }
                }).FirstOrDefault();
        }
    }
}
