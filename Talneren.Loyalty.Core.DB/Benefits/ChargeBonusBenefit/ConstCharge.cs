/*
 * Holds a SetUsingType; Empty builds one through the protected constructor, which leaves Type at
 * its default.
 */
namespace Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit
{
    public class ConstCharge
    {
        public SetUsingType Type { get; protected set; }

        public ConstCharge(SetUsingType type)
        {
            Type = type;
        }

        public static ConstCharge Empty()
        {
            return new ConstCharge();
        }

        protected ConstCharge()
        {
        }
    }
}
