/*
 * Plain data classes for a contact and its brand, with Swashbuckle SwaggerSchema attributes that
 * supply the field descriptions shown in the generated OpenAPI docs.
 */
using Swashbuckle.AspNetCore.Annotations;
using System;

namespace Talneren.Loyalty.Processing.Application.Queries.Calculate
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

        /// <summary>
        /// Nothing here sets this nested brand, so it stays null unless a caller or deserializer
        /// fills it.
        /// </summary>
        [SwaggerSchema("Бренд")]
        public BrandDto Brand { get; set; }
    }

    /// <summary>
    /// Has no class-level SwaggerSchema, unlike ContactDto.
    /// </summary>
    public class BrandDto
    {
        /// <summary>
        /// Код бренда
        /// </summary>
        [SwaggerSchema("Код бренда")]
        public string Code { get; set; }
    }
}
