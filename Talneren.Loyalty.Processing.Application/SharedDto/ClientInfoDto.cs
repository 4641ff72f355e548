/*
 * Identifies the client in a request through several optional fields. ContactService checks Ids,
 * Id, CardNumber and MobilePhone in that order and uses only the first one that is set. Name is
 * read only when a contact is created from a phone number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    [SwaggerSchema("Данные клиента")]
    public class ClientInfoDto
    {
        /// <summary>
        /// The Phone attribute checks only the format; ContactService reduces the number to digits
        /// before matching.
        /// </summary>
        [Phone]
        [SwaggerSchema("Мобильный телефон клиента")]
        public string MobilePhone { get; set; }
        
        [StringLength(50)]
        [SwaggerSchema("Номер карты клиента")]
        public string CardNumber { get; set; }
        
        [StringLength(50)]
        [SwaggerSchema("Имя клиента")]
        public string Name { get; set; }
        
        [SwaggerSchema("Id клиента")]
        public Guid? Id { get; set; }

        [StringLength(50)]
        [SwaggerSchema("Код бренда")]
        public string BrandCode { get; set; }

        [SwaggerSchema("Внешний идентификатор")]
        public Dictionary<string, string> Ids { get; set; }
    }
}
