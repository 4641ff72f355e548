/*
 * Input shape for creating a loyalty contact; data annotations bound field lengths and formats,
 * and Subscriptions has the type that CreateSubscriptionsService.CreateSubscriptions accepts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using static Talneren.Loyalty.PersonalArea.Application.Constants;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
	[SwaggerSchema("Контакт лояльности")]
	public class CreateContactDto
	{
		/// <summary>
		/// StringLength only caps the length; null and empty pass, so Id is optional at validation.
		/// </summary>
		[SwaggerSchema("Идентификатор")]
		[StringLength(50)]
		public string Id { get; set; }

		[SwaggerSchema("Код бренда")]
		[StringLength(50)]
		public string BrandCode { get; set; }
		
		[SwaggerSchema("Имя")]
		[StringLength(100)]
		public string FirstName { get; set; }

		[SwaggerSchema("Фамилия")]
		[StringLength(100)]
		public string Surname { get; set; }

		[SwaggerSchema("Отчество")]
		[StringLength(100)]
		public string MiddleName { get; set; }

		/// <summary>
		/// Email and Phone formats are checked only when a value is present.
		/// </summary>
		[SwaggerSchema("Email")]
		[EmailAddress]
		public string Email { get; set; }

		[SwaggerSchema("Телефон")]
		[Phone]
		public string Phone { get; set; }

		/// <summary>
		/// Birthday and Gender are nullable, so leaving them out keeps them null rather than
		/// defaulting.
		/// </summary>
		[SwaggerSchema("Дата рождения")]
		public DateTime? Birthday { get; set; } 

		[SwaggerSchema("Пол")]
		public Gender? Gender { get; set; }
		
		[SwaggerSchema("Страна")]
		[StringLength(50)]
		public string Country { get; set; }

		[SwaggerSchema("Город")]
		[StringLength(50)]
		public string City { get; set; }

		[SwaggerSchema("Адрес")]
		[StringLength(200)]
		public string Address { get; set; }

		[SwaggerSchema("Подписки")]
		public List<SubscriptionDto> Subscriptions { get; set; }

		[SwaggerSchema("Дополнительные поля")]
		public Dictionary<string, object> CustomFields { get; set; }

		/// <summary>
		/// There is no LoyaltyId or CardNumber here, unlike ContactIdsDto; external identifiers go
		/// in Ids.
		/// </summary>
		[SwaggerSchema("Внешние идентификаторы")]
		public Dictionary<string, string> Ids { get; set; }
    }
}
