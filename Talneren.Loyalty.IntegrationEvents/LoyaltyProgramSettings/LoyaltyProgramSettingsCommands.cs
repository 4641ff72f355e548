/*
 * Event for one changed program setting, given as a string id and string value.
 */
namespace Talneren.Loyalty.IntegrationEvents.LoyaltyProgramSettings
{
  public class LoyaltyProgramSettingUpdatedEvent : EntityIntegrationEvent
  {
    public string Id { get; set; }
    public string Value { get; set; }
  }
}
