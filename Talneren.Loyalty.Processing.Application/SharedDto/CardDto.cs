/*
 * Exposes a loyalty card through the API: its number, its CardState, and whether it is the main
 * card.
 */
using Talneren.Loyalty.Processing.Domain;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    [SwaggerSchema("Карта лояльности")]
    public class CardDto
    {
        [SwaggerSchema("Ногмер карты")]
        public string Number { get; set; }
        
        [SwaggerSchema("Состояние")]
        public CardState State { get; set; }
        
        [SwaggerSchema("Основная")]
        public bool IsMain { get; set; }
    }
}
