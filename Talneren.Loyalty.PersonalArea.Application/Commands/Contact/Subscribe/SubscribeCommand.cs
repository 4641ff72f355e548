/*
 * Request data for setting a contact's subscription: which contact, which channel, the new status,
 * and a type, category and source; it is sent as a command that yields a Result.
 */
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Subscribe
{
    public class SubscribeCommand : ICommand<Result>
    {
        /// <summary>
        /// Marked as required for DataAnnotations validation; the identifiers inside the DTO are
        /// not checked here.
        /// </summary>
        [Required]
        public ContactIdsDto Contact { get; set; }
        
        [SwaggerSchema("Канал коммуникаций (sms, email)")]
        public Channel Channel { get; set; }

        [SwaggerSchema("Статус подписки")]
        public SubscriptionStatus Status { get; set; }

        [SwaggerSchema("Тип")]
        public string Type { get; set; }

        /// <summary>
        /// When validated, Category must be 1 to 250 characters, so an empty string fails, while
        /// StringLength on its own lets null pass.
        /// </summary>
        [StringLength(250, MinimumLength = 1)]
        [SwaggerSchema("Категория")]
        public string Category { get; set; }

        /// <summary>
        /// Source follows the same rule with a limit of 1 to 50 characters.
        /// </summary>
        [StringLength(50, MinimumLength = 1)]
        [SwaggerSchema("Источник")]
        public string Source { get; set; }
    }
}
