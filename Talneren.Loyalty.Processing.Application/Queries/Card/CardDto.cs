/*
 * Card lookup result: the card state plus its contact, null when the card has none.
 */
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Application.Queries.Contact;

namespace Talneren.Loyalty.Processing.Application.Queries.Card
{
    public class CardDto
    {
        public CardState State { get; set; }

        public ContactDto Contact { get; set; }
    }
}
