using System;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Card.Assign
{
    /// <summary>
    /// Привязка карты к контакту
    /// </summary>
    public class AssignCardCommand : ICommand
    {
        /// <summary>
        /// Optional; null means the caller gave no time for the assignment.
        /// </summary>
        public DateTime? DateTime { get; set; }
        /// <summary>
        /// Номер магазина, с которого была создана карта
        /// </summary>
        public string ShopCode { get; set; }

        /// <summary>
        /// The card to link to the contact described below.
        /// </summary>
        public string CardNumber { get; set; }

        /// <summary>
        /// Данные о контакте
        /// </summary>
        public ContactInputDto Contact { get; set; }
    }
}
