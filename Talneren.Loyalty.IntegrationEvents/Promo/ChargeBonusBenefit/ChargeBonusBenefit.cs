/*
 * Settings for a benefit that charges bonuses. The amount, bonus type and amount type sit on
 * ChargeBonusDto, with nested DTOs for when the bonuses activate and expire and for constant or
 * percent charging.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit
{
  public class ChargeBonusDto
  {
    public double Amount { get; set; }
    public Guid Type { get; set; }
    public AmountType AmountType { get; set; }
    /// <summary>
    /// Activation and Expiration share one DTO, so both can be given either as a fixed Date or as a
    /// Period with its PeriodType and DateType.
    /// </summary>
    public ChargeBonusValidityDto Activation { get; set; }
    public ChargeBonusValidityDto Expiration { get; set; }
    /// <summary>
    /// ConstCharge and PercentCharge are separate references, each holding the settings for its own
    /// style of charge.
    /// </summary>
    public ConstChargeDto ConstCharge { get; set; }
    public PercentChargeDto PercentCharge { get; set; }
  }

  public class ChargeBonusValidityDto
  {
    public ValidityType ValidityType { get; set; }
    public DateTime Date { get; set; }
    public int Period { get; set; }
    public PeriodType PeriodType { get; set; }
    public DateType DateType { get; set; }
  }

  public class ConstChargeDto
  {
    public SetUsingType Type { get; set; }
  }

  public class PercentChargeDto
  {
    public TargetType Type { get; set; }
    public Guid ProductSegmentId { get; set; }
  }
}
