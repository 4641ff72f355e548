/*
 * Defines a query message that carries the criteria for looking up contact information, and
 * through IQuery<Result<InfoDto>> declares that its result is an InfoDto wrapped in Result.
 * Validation attributes bound the string fields, and SwaggerSchema attributes supply the API
 * schema descriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Contact
{
    /// <summary>
    /// The standard length, phone and email attributes treat null as valid, so any of those string
    /// fields may be left unset. Id, CardNumber and BrandCode fail only above 50 characters. Ids
    /// has no validation attribute, so any keys and values pass.
    /// </summary>
    public class InfoQuery : IQuery<Result<InfoDto>>
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        [SwaggerSchema("Идентификатор")]
        [StringLength(50)]
        public string Id { get; set; }

        /// <summary>
        /// Идентификатор Loyalty
        /// </summary>
        [SwaggerSchema("Идентификатор Loyalty")]
        [GuidValidation]
        public Guid LoyaltyId { get; set; }

        /// <summary>
        /// Мобильный телефон
        /// </summary>
        [SwaggerSchema("Мобильный телефон")]
        [Phone]
        public string Phone { get; set;}

        /// <summary>
        /// Номер карты
        /// </summary>
        [SwaggerSchema("Номер карты")]
        [StringLength(50)]
        public string CardNumber { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        [SwaggerSchema("Email")]
        [EmailAddress]
        public string Email { get; set; }

        /// <summary>
        /// Код бренда
        /// </summary>
        [SwaggerSchema("Код бренда")]
        [StringLength(50)]
        public string BrandCode { get; set; }

        /// <summary>
        /// Внешний идентификатор
        /// </summary>
        [SwaggerSchema("Внешний идентификатор")]
        public Dictionary<string, string> Ids { get; set; }
    }
}
