/*
 * Event marking a referral program as started, by its Id.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.ReferralProgram
{
  public class ReferralProgramStartedEvent: EntityIntegrationEvent
  {
    public Guid Id { get; set; }
  }
}
