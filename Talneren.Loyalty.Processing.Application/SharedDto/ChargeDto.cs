/*
 * Reports bonus points charged under a promotion. Amount is a double, and Type gives the bonus
 * type as a plain string rather than as an entity.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    [SwaggerSchema("Начисление бонусных баллов")]
    public class ChargeDto
    {
        [SwaggerSchema("Акция")]
        public PromoDto Promotion { get; set; }
        
        [SwaggerSchema("Начислено бонусных баллов")]
        public double Amount { get; set; }
        
        [SwaggerSchema("Тип бонусных баллов")]
        public string Type { get; set; }
    }
}
