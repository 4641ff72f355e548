/*
 * Name and value pair of plain strings for an identifier from another system.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
  public class ExternalId
  {
    public string Name { get; set; }
    public string Value { get; set; } 
  }
}
