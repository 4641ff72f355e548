/*
 * Mutable value type holding the amount, bonus type, activation delay and validity used for a
 * single bonus accrual.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.ChargeBonus
{
  public struct ChargeBonusParameters
  {
    public double Amount { get; set; }
    
    public Guid TypeId { get; set; }

    public int DaysBeforeActivation { get; set; }

    public ChargeBonusValidity Validity { get; set; }
  }
}
