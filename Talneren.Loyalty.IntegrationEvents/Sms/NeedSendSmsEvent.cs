/*
 * SMS send request with phone, sender name and text; it derives from IntegrationEvent directly, so
 * it has no RecordId.
 */
using Talneren.Common.Events;

namespace Talneren.Loyalty.IntegrationEvents.Sms
{
  public class NeedSendSmsEvent: IntegrationEvent
  {
    public string MobilePhone { get; set; }
    public string FromName { get; set; }
    public string Text { get; set; }
  }
}
