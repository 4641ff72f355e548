/*
 * Identifies a promotion in API payloads by an optional id, plus its name and description.
 */
using System;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    [SwaggerSchema("Акция")]
    public class PromoDto
    {
        [SwaggerSchema("Id акции")]
        public Guid? Id { get; set; }
        
        [SwaggerSchema("Название")]
        public string Name { get; set; }
        
        [SwaggerSchema("Описание")]
        public string Description { get; set; }
    }
}
