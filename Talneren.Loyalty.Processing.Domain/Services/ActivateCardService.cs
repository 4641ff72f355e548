/*
 * Links a contact to a card, refusing cards that are not in the New state or already have a
 * contact.
 */
using Talneren.Loyalty.Processing.Domain.Exceptions;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class ActivateCardService : IActivateCardService
    {
        public void ActivateCard(Contact contact, Card card)
        {
            if (card.State != CardState.New)
                throw new ProcessingException("card_is_not_new_state");

            if (card.Contact != null)
            {
                throw new ProcessingException("card_already_activated");
            }
            // Reached only when both checks pass.
            card.ActivateBy(contact);
        }
    }
}
