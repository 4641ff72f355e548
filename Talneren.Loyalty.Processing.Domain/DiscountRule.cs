namespace Talneren.Loyalty.Processing.Domain
{
    /// <summary>
    /// Values are explicit; OneByOne (0) is what an unset field holds.
    /// </summary>
    public enum DiscountRule
    {
        OneByOne = 0,

        //Применить сумму скидок
        Sum = 1,

        //Применить наиболее выгодную скидку
        MaximumProfit = 2,

        //Исключить
        Exclude = 3
    }
}
