namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    /// <summary>
    /// Purchase amount range; this class sets no ordering or inclusiveness for its bounds.
    /// </summary>
    public class PurchaseAmountConditionDto
    {
        // Purchase Amount From
        public double AmountFrom { get; set; }
        // Purchase Amount To
        public double AmountTo { get; set; }
    }
}
