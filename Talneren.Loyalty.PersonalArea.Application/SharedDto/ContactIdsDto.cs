/*
 * Identifies a contact by any of several keys; IdentityContactService.IdentifiersIsFilled enforces
 * the at-least-one rule stated in the schema text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
	[SwaggerSchema("Идентификация контакта. Необходимо заполнить минимум один идентификатор.")]
	public class ContactIdsDto
	{
		[SwaggerSchema("Идентификатор")]
		public string Id { get; set; }

		/// <summary>
		/// Guid.Empty counts as not supplied.
		/// </summary>
		[SwaggerSchema("Идентификатор Loyalty")]
		public Guid LoyaltyId { get; set; }

		/// <summary>
		/// StringLength caps the card number at 50 characters and lets null through.
		/// </summary>
		[SwaggerSchema("Номер карты")]
		[StringLength(50)]
		public string CardNumber { get; set; }

		[SwaggerSchema("Мобильный телефон")]
		[Phone]
		public string Phone { get; set; }

		[SwaggerSchema("Email")]
		[EmailAddress]
		public string Email { get; set; }

		/// <summary>
		/// Not counted as an identifier.
		/// </summary>
		[SwaggerSchema("Код бренда")]
		public string BrandCode { get; set; }

		[SwaggerSchema("Внешний идентификатор")]
		public Dictionary<string, string> Ids { get; set; }
	}
}
