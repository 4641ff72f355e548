/*
 * Holds how a bonus charge is computed: an amount, whether it is a percent of the purchase or a
 * fixed count, and a validity period. Empty() gives a zero-amount instance with an empty validity.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain
{
    public class ChargeBonusParameters : IValueObject
    {
        public int Amount { get; protected set; }
        public ChargeType Type { get; protected set; }

        public ChargeBonusValidity Validity { get; protected set; }

        public ChargeBonusParameters(int amount, ChargeType type, ChargeBonusValidity validity)
        {
            Amount = amount;
            Type = type;
            Validity = validity;
        }

        public static ChargeBonusParameters Empty()
        {
            // Type is not set here, so it keeps its default, PercentOfPurchase.
            return new ChargeBonusParameters()
            {
                Validity = ChargeBonusValidity.Empty(),
                Amount = 0
            };
        }

        protected ChargeBonusParameters() { }
    }

    public enum ChargeType
    {
        PercentOfPurchase,
        FixedCount
    }
}
