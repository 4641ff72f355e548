/*
 * Describes a loyalty contact with personal data, subscriptions, brand, custom fields and external
 * identifiers; the SwaggerSchema texts document each field in the API schema.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using static Talneren.Loyalty.PersonalArea.Application.Constants;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
	[SwaggerSchema("Контакт лояльности")]
	public class ContactDto
	{
		[SwaggerSchema("Идентификатор")]
		public string Id { get; set; }

		/// <summary>
		/// A Guid is never null, so an unset value arrives as Guid.Empty.
		/// </summary>
		[SwaggerSchema("Идентификатор Loyalty")]
		public Guid LoyaltyId { get; set; }

		[SwaggerSchema("Имя")]
		public string FirstName { get; set; }

		[SwaggerSchema("Фамилия")]
		public string Surname { get; set; }

		[SwaggerSchema("Отчество")]
		public string MiddleName { get; set; }

		/// <summary>
		/// Phone and EmailAddress validation accepts null, so both fields stay optional; only a
		/// non-null value must match the format.
		/// </summary>
		[SwaggerSchema("Номер телефона")]
		[Phone]
		public string Phone { get; set; }

		[SwaggerSchema("Email")]
		[EmailAddress]
		public string Email { get; set; }

		[SwaggerSchema("Пол")]
		public Gender? Gender { get; set; }

		[SwaggerSchema("Страна")]
		public string Country { get; set; }

		[SwaggerSchema("Город")]
		public string City { get; set; }

		[SwaggerSchema("Адрес")]
		public string Address { get; set; }

		[SwaggerSchema("Дата рождения")]
		public DateTime? Birthday { get; set; }

		[SwaggerSchema("Подписки")]
		public List<SubscriptionDto> Subscriptions { get; set; }

		[SwaggerSchema("Дата регистрации")]
		public DateTime? RegistrationDate { get; set; }

		[SwaggerSchema("Телефон подтверждён")]
		public bool PhoneConfirmed { get; set; }

		[SwaggerSchema("Бренд")]
		public BrandDto Brand { get; set; }

		/// <summary>
		/// Values are untyped objects, so their shape depends on the sender and the serializer.
		/// </summary>
		[SwaggerSchema("Дополнительные поля")]
		public Dictionary<string, object> CustomFields { get; set; }

		[SwaggerSchema("Внешние идентификаторы")]
		public Dictionary<string, string> Ids { get; set; }
	}
}
