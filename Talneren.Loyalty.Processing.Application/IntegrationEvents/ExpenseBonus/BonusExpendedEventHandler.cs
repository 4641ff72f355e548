/*
 * Records and deletes bonus expense entries from integration events. A create is stored only when
 * its id is new and both the referenced contact and bonus type exist in storage; otherwise the
 * event is dropped and nothing is saved. A delete looks the entry up by record id and does nothing
 * when it is absent.
 */
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.ExpenseBonus
{
    public class BonusExpensedEventHandler : IIntegrationEventHandler<BonusExpensedEvent>, IIntegrationEventHandler<BonusExpenseDeletedEvent>
    {
        private readonly IStorage _storage;

        public BonusExpensedEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BonusExpensedEvent @event)
        {
            // Skipping a known id makes a repeated event harmless.
            var exists = _storage.BonusExpense.Any(c => c.Id == @event.Id);

            if (exists)
            {
                return;
            }

            var customer = _storage.Contact.FirstOrDefault(c => c.Id == @event.ContactId);

            if (customer != null)
            {
                var bonusType = _storage.BonusType.FirstOrDefault(t => t.Id == @event.TypeId);

                if (bonusType != null)
                {
                    // The double amount is converted with Money.FromDouble, and the expense links
                    // to the loaded contact and bonus type entities rather than to bare ids.
                    var bonusExpense = new Domain.BonusExpense(@event.Id, customer, Domain.Money.FromDouble(@event.Amount), @event.Date, bonusType);
                    _storage.BonusExpense.Add(bonusExpense);

                    _storage.SaveChanges();
                }
            }
        }

        public void Handle(BonusExpenseDeletedEvent @event)
        {
            var bonusExpense = _storage.BonusExpense.Find(@event.RecordId);

            if (bonusExpense != null)
            {
                _storage.BonusExpense.Remove(bonusExpense);
                _storage.SaveChanges();
            }
        }
    }
}
