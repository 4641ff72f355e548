/*
 * Carries the input for editing an existing contact: the contact data with its identifiers, and an
 * optional shop code that, when set, replaces the contact's registration place.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.Queries.Contact;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Edit
{
    public class EditCommand : ICommand<Result>
    {
		[Required]
		[SwaggerSchema("Данные клиента")]
		public EditContactDto Contact { get; set; }
		
		[StringLength(50)]
		[SwaggerSchema("Код точки продаж, где выполняется регистрация клиента")]
		public string ShopCode { get; set; }
    }

    /// <summary>
    /// Adds the Loyalty id and card number to the creation data; the handler passes both to the
    /// contact lookup.
    /// </summary>
    public class EditContactDto : CreateContactDto
	{
		[GuidValidation]
		[SwaggerSchema("Идентификатор Loyalty")]
		public Guid LoyaltyId { get; set; }

		[StringLength(50)]
		[SwaggerSchema("Номер карты")]
		public string CardNumber { get; set; }
	}
}
