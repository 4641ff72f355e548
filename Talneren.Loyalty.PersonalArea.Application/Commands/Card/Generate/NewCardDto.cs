/*
 * Response holding the number of the newly generated card, described for Swagger.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Card.Generate
{
    public class NewCardDto
    {
        [SwaggerSchema("Номер карты")]
        public string Number { get; set; }
    }
}
