/*
 * Loyalty card shape for the API: its number, its state and whether it is the main card.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
	[SwaggerSchema("Карта лояльности")]
	public class CardDto
	{
		[SwaggerSchema("Номер")]
		public string Number { get; set; }

		[SwaggerSchema("Состояние")]
		public CardState State { get; set; }

		[SwaggerSchema("Основная")]
		public bool IsMain { get; set; }
    }
}
