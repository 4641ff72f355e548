/*
 * Event marking a referral program as completed, by its Id.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.ReferralProgram
{
  public class ReferralProgramCompletedEvent: EntityIntegrationEvent
  {
    public Guid Id { get; set; }
  }
}
