/*
 * Value object recording how a constant bonus charge is used. Empty() yields the OnceForPurchase
 * default.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public class ConstCharge : IValueObject
    {
        public SetUsingType Type { get; protected set; }

        public ConstCharge(SetUsingType type)
        {
            Type = type;
        }

        /// <summary>
        /// The protected parameterless constructor leaves Type at its default value. Only derived
        /// types or reflection can call it.
        /// </summary>
        protected ConstCharge()
        {
        }

        public static ConstCharge Empty()
        {
            return new ConstCharge(SetUsingType.OnceForPurchase);
        }
    }
}
