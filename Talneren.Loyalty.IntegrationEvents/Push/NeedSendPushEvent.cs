/*
 * Request to send a push message with a type, caption and text to a mobile phone.
 */
namespace Talneren.Loyalty.IntegrationEvents.Push
{
  public class NeedSendPushEvent : EntityIntegrationEvent
  {
    public string Type { get; set; }
    public string Caption { get; set; }
    public string MobilePhone { get; set; }
    public string Text { get; set; }
  }
}
