/*
 * Carries a discount as a single integer Percent, which is 0 until set.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo {
    public class DiscountDto {
        public int Percent { get; set; }
    }
}
