/*
 * Sets card fields in place: a full update of number, contact and state, activation bound to a
 * contact, or a contact change alone.
 */
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class CardExtentions
    {
        public static void Update(this Card card, string number, Contact contact, CardState state)
        {
            card.Number = number;
            card.State = state;
            card.Contact = contact;
        }
        /// <summary>
        /// Sets the state to Activated whatever it was before.
        /// </summary>
        public static void ActivateBy(this Card card, Contact contact)
        {
            card.Contact = contact;
            card.State = CardState.Activated;
        }
        public static void UpdateContact(this Card card, Contact contact)
        {
            card.Contact = contact;
        }
    }
}
