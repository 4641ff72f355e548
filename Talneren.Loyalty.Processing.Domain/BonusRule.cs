namespace Talneren.Loyalty.Processing.Domain
{
    /// <summary>
    /// Values are explicit; Sum (0) is what an unset field holds.
    /// </summary>
    public enum BonusRule
    {
        //Начислить все
        Sum = 0,

        //Начислить из наибольших скидок
        MaximumProfit = 1,

        //Исключить
        Exclude = 2
    }
}
