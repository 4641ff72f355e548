/*
 * Request to confirm a contact's code: the Contact part identifies the contact through the fields
 * of ContactIdsDto, and Code is compared by the handler with the code stored on that contact.
 */
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.CheckCode
{
    public class CheckCodeCommand : ICommand<Result>
    {
        /// <summary>
        /// Данные для идентификации клиента
        /// </summary>
        [Required]
        public ContactIdsDto Contact { get; set; }

        /// <summary>
        /// Код
        /// </summary>
        [Required]
        [SwaggerSchema("Код")]
        public string Code { get; set; }
    }
}
