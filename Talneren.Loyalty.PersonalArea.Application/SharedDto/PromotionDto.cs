/*
 * Promotion shown through the API by name and description, both free text with no length limits.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
	[SwaggerSchema("Акция")]
	public class PromotionDto
	{
		[SwaggerSchema("Название")]
		public string Name { get; set; }

		[SwaggerSchema("Описание")]
		public string Description { get; set; }
	}
}
