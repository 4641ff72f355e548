/*
 * Request data for sending a code to a contact, with an optional sender name and a delivery
 * channel; it is sent as a command that yields a Result.
 */
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.SendCode
{
    public class SendCodeCommand : ICommand<Result>
    {
        [Required]
        public ContactIdsDto Contact { get; set; }
        
        [SwaggerSchema("Имя отправителя сообщения (в случае отправки SMS)")]
        public string From { get; set; }

        /// <summary>
        /// Defaults to Channel.Sms, so a request that leaves the channel out gets SMS.
        /// </summary>
        [SwaggerSchema("Канал отправки")]
        public Channel Channel { get; set; } = Channel.Sms;
    }
}
