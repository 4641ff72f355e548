/*
 * Plain container for a client's bonus figures as doubles. The SwaggerSchema texts only describe
 * the fields in the generated API schema. Nothing here computes the values or keeps them
 * consistent with each other.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Queries.Calculate
{
    public class BonusInfoDto
    {
        [SwaggerSchema("Бонусный баланс (количество бонусных баллов, которые можно потратить, если нет доп. ограничений по сумме чека)")]
        public double Balance { get; set; }

        /// <summary>
        /// Per its schema text this is Balance plus future accruals, but the class does not compute
        /// or check that sum.
        /// </summary>
        [SwaggerSchema("Общий Бонусный баланс (BonusBalance + сумма будущих начислений)")]
        public double TotalBalance { get; set; }

        [SwaggerSchema("Максимальное количество бонусных баллов, доступных для оплаты данной покупки")]
        public double AvailableAmount { get; set; }

        [SwaggerSchema("Минимальное количество бонусных баллов, доступных для оплаты данной покупки")]
        public double MinAvailableAmount { get; set; }
    }
}
