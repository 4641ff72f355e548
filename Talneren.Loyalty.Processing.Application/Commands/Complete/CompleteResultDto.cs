/*
 * Response for purchase completion, listing the bonus charges made. The Swagger attribute supplies
 * the property description.
 */
using Talneren.Loyalty.Processing.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Commands.Complete
{
    public class CompleteResultDto
    {
        [SwaggerSchema("Начисления бонусных баллов")]
        public ChargeDto[] ChargedBonuses { get; set; }
    }
}
