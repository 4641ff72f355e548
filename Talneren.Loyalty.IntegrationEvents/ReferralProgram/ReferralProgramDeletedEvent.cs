/*
 * Event marking a referral program as deleted, by its Id.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.ReferralProgram
{
  public class ReferralProgramDeletedEvent: EntityIntegrationEvent
  {
    public Guid Id { get; set; }
  }
}
