/*
 * Describes a validity period as a count of months or days. A count of zero marks the period as
 * empty.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public class ChargeBonusValidity : IValueObject
    {
        public int Validity { get; set; }

        public ValidityType ValidityType { get; set; }

        public ChargeBonusValidity(int validity, ValidityType validityType)
        {
            Validity = validity;
            ValidityType = validityType;
        }

        public static ChargeBonusValidity Empty()
        {
            // ValidityType is not set here, so it keeps its default, Months.
            return new ChargeBonusValidity()
            {
                Validity = 0
            };
        }

        public bool IsEmpty()
        {
            // Only the count is checked, so new ChargeBonusValidity(0, Days) is also empty.
            return Validity == 0;
        }

        protected ChargeBonusValidity() { }
    }

    public enum ValidityType
    {
        Months,
        Days
    }
}
