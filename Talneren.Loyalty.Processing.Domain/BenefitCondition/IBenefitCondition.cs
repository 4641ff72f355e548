using Talneren.Loyalty.Processing.Domain.BenefitCondition;
using System;

namespace Talneren.Loyalty.Processing.Domain.BenefitCondition
{
    /// <summary>
    /// Условие получения выгоды
    /// </summary>
    public interface IBenefitCondition
    {
        /// <summary>
        /// Тип условияди получения выгоды
        /// </summary>
        ConditionType Type { get; }

        /// <summary>
        /// Выполняется ли условия для выгоды
        /// </summary>
        /// <param name="purchase">Покупка</param>
        /// <param name="product">Продукт в покупке</param>
        /// <returns></returns>
        bool Check(Purchase purchase, PurchaseProduct product);
    }
}
