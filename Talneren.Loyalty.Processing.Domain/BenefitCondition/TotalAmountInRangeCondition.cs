using System;

namespace Talneren.Loyalty.Processing.Domain.BenefitCondition
{
    /// <summary>
    /// Если общая сумма покупки находится в указанном диапазоне
    /// </summary>
    public class TotalAmountInRangeCondition : IBenefitCondition
    {
        public TotalAmountInRangeCondition(double amountFrom, double? amountTo)
        {
            this.Type = ConditionType.IfTotalAmountInRange;
            this.AmountFrom = amountFrom;
            this.AmountTo = amountTo;
        }

        public ConditionType Type { get; protected set; }

        /// <summary>
        /// Ще сумма покупки должна быть гтоже и быше
        /// </summary>
        public double AmountFrom { get; protected set; }

        /// <summary>
        /// Чья сумма покупки должна быть не выше
        /// </summary>
        public double? AmountTo { get; protected set; }

        /// <summary>
        /// Выполняется ли условия для выгоды
        /// </summary>
        /// <param name="purchase">Покупка</param>
        /// <param name="product">Продукт в покупке</param>
        /// <returns></returns>
        public bool Check(Purchase purchase, PurchaseProduct product)
        {
            // Both bounds are inclusive. A null AmountTo makes the lifted comparison false, so
            // there is no upper limit. Example: 100 to 500 accepts 100 and 500 and rejects 99.99
            // and 500.01.
            if (AmountFrom > purchase.Amount || AmountTo < purchase.Amount)
            {
                return false;
            }

            return true;
        }
    }
}
