/*
 * Describes a contact returned by the API: its id, name, mobile phone and brand, with the brand
 * given only by its code.
 */
using System;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    [SwaggerSchema("Данные клиента")]
    public class ContactDto
    {
        [SwaggerSchema("Id")]
        public Guid Id { get; set; }
        
        [SwaggerSchema("Имя")]
        public string Name { get; set; }
        
        [SwaggerSchema("Мобильный телефон")]
        public string MobilePhone { get; set; }
        
        [SwaggerSchema("Бренд")]
        public BrandDto Brand { get; set; }
    }
}
