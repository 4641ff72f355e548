using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Unsubscribe
{
    /// <summary>
    /// Only Contact is required. Category and Source are length-checked only when present, since
    /// StringLength accepts null. Type and Reason have no length limit.
    /// </summary>
    public class UnsubscribeCommand : ICommand<Result>
    {
        [Required]
        public ContactIdsDto Contact { get; set; }

        [SwaggerSchema("Канал коммуникаций (sms, email)")]
        public Channel Channel { get; set; }

        /// <summary>
        /// Тип (посуточная, частотная, и т.п.)
        /// </summary>
        [SwaggerSchema("Тип")]
        public string Type { get; set; }

        /// <summary>
        /// Категория
        /// </summary>
        [StringLength(250, MinimumLength = 1)]
        [SwaggerSchema("Категория")]
        public string Category { get; set; }

        /// <summary>
        /// Источник, из которого получена информация о подписке (например, для email - это источник, присылающий письма,
        /// для sms - от какого партнера поступают СМС)
        /// </summary>
        [StringLength(50, MinimumLength = 1)]
        [SwaggerSchema("Источник")]
        public string Source { get; set; }

        /// <summary>
        /// Причина (код) отписки
        /// </summary>
        [SwaggerSchema("Причина отписки")]
        public string Reason { get; set; }
    }
}
