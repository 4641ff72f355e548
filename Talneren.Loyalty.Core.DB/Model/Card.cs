using System;
using Talneren.Loyalty.Core.DB.Enums;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Условная карта
    /// Карта как основное понятие существует только для отображения подобия реальных карт внутри системы.
    /// Карта обладает каким-то номером, а также сотояниями, которые можно изменять.
    /// </summary>
    public class Card : BaseEntity
    {
        public string Number { get; set; }

        /// <summary>
        /// Every card built by the public constructor starts as CardState.New.
        /// </summary>
        public CardState State { get; set; }

        /// <summary>
        /// Null when the card is created without a contact.
        /// </summary>
        public Contact? Contact { get; set; }

        /// <summary>
        /// No constructor sets this, so it starts false.
        /// </summary>
        public bool IsMain { get; set; }

        protected Card()
        {
        }

        public Card(Guid id, string number, Contact? contact = null)
        {
            Id = id;
            Number = number;
            State = CardState.New;
            Contact = contact;
        }
    }
}
