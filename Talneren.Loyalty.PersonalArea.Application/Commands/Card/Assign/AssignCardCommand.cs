using System;
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Edit;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Card.Assign
{
    /// <summary>
    /// Привязать карту к контакту
    /// </summary>
    /// <remarks>
    /// Привязывает анонимную карту, ранее созданную в сервисе. Контакт должен быть обязательно создан в сервисе даже если анонимный, 
    /// при этом не обязательно его создавать с функцией создания карты. 
    /// Необходимо описывать Id контакта, чтобы избежать некорректных перепривязок (если уже создавали карту в контакте или перепривязывали несколько карт) - 
    /// при описании id, если ситуация не будет корректной, привязка не произойдет, в отличие от ситуации без описания id. Если контакт остался анонимным, то надо задавать ложь в поле "IsRegistered".
    /// </remarks>
    public class AssignCardCommand : ICommand<Result>
    {
        /// <summary>
        /// Данные клиента
        /// </summary>
        [Required]
        [SwaggerSchema("Данные клиента")]
        public EditContactDto Contact { get; set; }

        /// <summary>
        /// Номер анонимной карты
        /// </summary>
        [Required]
        [StringLength(20)]
        [SwaggerSchema("Номер анонимной карты")]
        public string CardNumber { get; set; }

        /// <summary>
        /// Код точки продаж (сайта), если карта создавалась удаленно на сайте
        /// </summary>
        [StringLength(50)]
        [SwaggerSchema("Код точки продаж (сайта), где выполняется привязка карты")]
        public string ShopCode { get; set; }

        /// <summary>
        /// Дата/время привязки
        /// </summary>
        [SwaggerSchema("Дата/время привязки карты")]
        public DateTime? DateTime { get; set; }
    }
}
