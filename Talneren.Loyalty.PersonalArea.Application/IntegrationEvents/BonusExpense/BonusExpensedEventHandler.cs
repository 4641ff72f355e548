/*
 * Mirrors bonus expenses from integration events into local storage in the same way as bonus
 * charges. An expensed event creates a BonusExpense for a known contact and bonus type, a deleted
 * event removes it, and repeated events are ignored.
 */
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.BonusExpense
{
    public class BonusExpensedEventHandler : IIntegrationEventHandler<BonusExpensedEvent>,
                                             IIntegrationEventHandler<BonusExpenseDeletedEvent>
    {
        private readonly IStorage _storage;

        public BonusExpensedEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BonusExpensedEvent @event)
        {
            var id = @event.RecordId != default ? @event.RecordId : @event.Id;

            // Проверка идемпотентности, чтобы не создавать Entity с ID, который уже сохранен в очереди транспортного уровня
            if (_storage.BonusExpense.Any(c => c.Id == id))
            {
                // Сущность уже создана в целевой системе
                return;
            }

            // An unknown contact or bonus type drops the event silently, and nothing is saved.
            var contact = _storage.Contact.Find(@event.ContactId);
            if (contact != null)
            {
                var bonusType = _storage.BonusType.Find(@event.TypeId);
                if (bonusType != null)
                {
                    // The expense is created with a single date and null for the last constructor
                    // argument.
                    var entity = new Domain.BonusExpense(id, contact, @event.Amount, @event.Date, bonusType, null);
                    _storage.BonusExpense.Add(entity);
                    _storage.SaveChanges();
                }
            }
        }

        public void Handle(BonusExpenseDeletedEvent @event)
        {
            // Looks up by RecordId only, without the Id fallback used on creation.
            var entity = _storage.BonusExpense.FirstOrDefault(i => i.Id == @event.RecordId);
            if (entity == null)
            {
                // Сущность уже обработана в целевой системе
                return;
            }

            _storage.BonusExpense.Remove(entity);
            _storage.SaveChanges();
        }
    }
}
