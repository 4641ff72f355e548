/*
 * Refers to a brand in API payloads by its code string alone.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    public class BrandDto
    {
        [SwaggerSchema("Код бренда")]
        public string Code { get; set; }
    }
}
