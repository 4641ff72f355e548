/*
 * Records and deletes bonus expenses from integration events. A new expense takes RecordId as its
 * id, or Id when RecordId is Guid.Empty. It is stored only if that id is new and both the
 * referenced contact and bonus type exist; otherwise the event is dropped without error. Its
 * amount is converted from a double with Money.FromDouble. A deletion looks the expense up by
 * RecordId alone and does nothing when no expense matches.
 */
using System;
using System.Linq;
using Talneren.Loyalty.Core.Application;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Talneren.Loyalty.Core.Application.Interfaces;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.ExpenseBonus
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
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.Id;
            if (_storage.BonusExpense.Any(c => c.Id == id))
                return;
            // A missing contact or bonus type ends the handler quietly, so no expense is stored
            // for this event.
            var contact = _storage.Contact.Find(@event.ContactId);
            if (contact is null)
                return;
            var type = _storage.BonusType.Find(@event.TypeId);
            if (type is null)
                return;
            var expense = new BonusExpense(id, contact, Loyalty.Core.DB.Structs.Money.FromDouble(@event.Amount), @event.Date, type, null);
            _storage.BonusExpense.Add(expense);
            _storage.SaveChanges();
        }

        public void Handle(BonusExpenseDeletedEvent @event)
        {
            // There is no fallback to another id here, unlike in the create handler.
            var expense = _storage.BonusExpense.FirstOrDefault(i => i.Id == @event.RecordId);
            if (expense is null)
                return;
            _storage.BonusExpense.Remove(expense);
            _storage.SaveChanges();
        }
    }
}
