/*
 * Deletion event for a bonus expense; the inherited RecordId is its only payload.
 */
namespace Talneren.Loyalty.IntegrationEvents.ExpenseBonus
{
  public class BonusExpenseDeletedEvent: EntityIntegrationEvent
  {
  }
}
