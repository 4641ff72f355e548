/*
 * Issues a new card: draws numbers from GenerateCardService until one is absent from the stored
 * cards, creates the card with a fresh Guid, records a CardCreated event whose RecordId and CardId
 * both carry that Guid, then saves and returns only the number to the caller.
 */
using System;
using System.Linq;
using Talneren.Common.CQRS;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.PersonalArea.Domain.Service;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Card.Generate
{
    public class GenerateCardCommandHandler : ICommandHandler<GenerateCardCommand, NewCardDto>
    {
        private readonly IStorage _storage;

        public GenerateCardCommandHandler(IStorage storage)
        {
            _storage = storage;
        }

        public NewCardDto Handle(GenerateCardCommand command)
        {
            string newNumber;

            // Retries while the drawn number already exists, so the returned number is unique
            // among the cards present when checked.
            do
            {
                newNumber = GenerateCardService.Generate();
            } while (_storage.Card.Any(e => e.Number == newNumber));
            
            var card = new Domain.Card(Guid.NewGuid(), newNumber, false, null);
            
            _storage.Card.Add(card);

            _storage.SaveEvent("CardCreated", new CardCreatedEvent
            {
                RecordId = card.Id,
                CardId = card.Id,
                Number = card.Number
            });

            _storage.SaveChanges();

            return new NewCardDto
            {
                Number = card.Number
            };
        }
    }
}
