/*
 * Activates a card for the given contact.
 */
namespace Talneren.Loyalty.Processing.Domain.Services
{
    public interface IActivateCardService
    {
        void ActivateCard(Contact contact, Card card);
    }
}
