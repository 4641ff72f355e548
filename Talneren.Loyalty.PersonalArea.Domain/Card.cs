/*
 * A loyalty card with its number, state, main flag and optional owner. A new card starts in state
 * New; AssignContact sets the owner and moves it to Activated, while UpdateContact swaps the owner
 * without touching state and Update overwrites all four values.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Card : BaseEntity
    {
        public string Number { get; protected set; }

        public CardState State { get; protected set; }

        public Contact Contact { get; protected set; }

        public bool IsMain { get; protected set; }

        protected Card() { }

        public Card(Guid id, string number, bool isMain, Contact contact = null)
        {
            Id = id;
            Number = number;
            State = CardState.New;
            Contact = contact;
            IsMain = isMain;
        }

        public void Update(string number, Contact contact, CardState state, bool isMain)
        {
            Number = number;
            State = state;
            Contact = contact;
            IsMain = isMain;
        }

        public void UpdateContact(Contact contact)
        {
            Contact = contact;
        }

        public void AssignContact(Contact contact)
        {
            Contact = contact;
            State = CardState.Activated;
        }
    }

    /// <summary>
    /// Numbers are explicit, so reordering members keeps each state's value.
    /// </summary>
    public enum CardState
    {
        New = 0,
        Activated = 1,
        Blocked = 2
    }
}
