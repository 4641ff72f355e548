/*
 * Carries the input for registering a new contact: required contact data, plus an optional shop
 * code of up to 50 characters, a registration date and a card number. Its result carries a
 * ContactIdsDto.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Create
{
    public class CreateCommand: ICommand<Result<ContactIdsDto>>
    {
		[Required]
		[SwaggerSchema("Данные клиента")]
        public CreateContactDto Contact { get; set; }

		[StringLength(50)]
		[SwaggerSchema("Код точки продаж, где выполняется регистрация клиента")]
		public string ShopCode { get; set; }

		[SwaggerSchema("Дата регистрации")]
		public DateTime? Date { get; set; }
		
		[SwaggerSchema("Номер карты")]
		public string Card { get; set; }
	}
}
