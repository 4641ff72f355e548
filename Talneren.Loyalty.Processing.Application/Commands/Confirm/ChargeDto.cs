/*
 * Holds a promotion's name and the bonus points it credited; Description attributes carry each
 * field's display label.
 */
using System.ComponentModel;

namespace Talneren.Loyalty.Processing.Application.Commands.Confirm
{
    public class ChargeDto
    {
        [Description("Имя акции")]
        public string PromotionName { get; set; }
        
        [Description("Начислено бонусных баллов")]
        public double Amount { get; set; }
    }
}
