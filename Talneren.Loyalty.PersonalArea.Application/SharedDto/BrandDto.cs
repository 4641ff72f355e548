/*
 * Identifies a brand by its code inside contact data.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
	[SwaggerSchema("Бренд")]
	public class BrandDto
	{
		public string Code { get; set; }
	}
}
