/*
 * Carries one contact event to be recorded: the contact data, a required event code, an optional
 * caller-generated request id used as an idempotency key, a shop code, a timestamp and free-form
 * extra data, and its handling returns a Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Edit;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Track
{
    public class TrackCommand : ICommand<Result>
    {
        [Required]
        [SwaggerSchema("Данные клиента")]
        public EditContactDto Contact { get; set; }

        [StringLength(50)]
        [SwaggerSchema("Идентификатор запроса. Генерируется на стороне системы, вызывающей сервис (ключ идемпотентности)")]
        public string RequestId { get; set; }

        /// <summary>
        /// EventCode is the only required string; it, RequestId and ShopCode are each capped at 50
        /// characters wherever DataAnnotations validation runs.
        /// </summary>
        [StringLength(50)]
        [Required]
        [SwaggerSchema("Код события")]
        public string EventCode { get; set; }

        [StringLength(50)]
        [SwaggerSchema("Код точки продаж (сайта), где сгенерировано событие")]
        public string ShopCode { get; set; }

        /// <summary>
        /// Non-nullable, so an omitted value arrives as DateTime.MinValue rather than null.
        /// </summary>
        [SwaggerSchema("Дата/время события")]
        public DateTime DateTime { get; set; }

        [SwaggerSchema("Дополнительные данные события")]
        public Dictionary<string, object> Data { get; set; }
    }
}
