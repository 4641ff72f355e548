/*
 * Immutable pair of a validity length and its unit, with a shortcut factory for day-based
 * validity.
 */
namespace Talneren.Loyalty.BpmOnline.Services.ChargeBonus
{
  public struct ChargeBonusValidity
  {
    public int Validity { get; }

    public ValidityType Type { get; }

    public ChargeBonusValidity(int validity, ValidityType type)
    {
      Validity = validity;
      Type = type;
    }

    /// <summary>
    /// Shortcut for a period measured in days; for example, Days(30) makes the accrual valid for 30
    /// days after it starts.
    /// </summary>
    public static ChargeBonusValidity Days(int days)
    {
      return new ChargeBonusValidity(days, ValidityType.Days);
    }
  }
}
