/*
 * Applies a refund to a stored purchase. The purchase's bonus charges are replaced by the charges
 * in the event, the listed expenses are removed and the new expenses are added, all committed by
 * one SaveChanges at the end. When the purchase id is unknown, nothing is staged before that save.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.IntegrationEvents.Refund;
using System.Linq;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Refund
{
    public class RefundEventHandler:IIntegrationEventHandler<RefundCreatedEvent>
    {
        private readonly IStorage _storage;

        public RefundEventHandler(IStorage storage) { 
            _storage = storage;
        }

        public void Handle(RefundCreatedEvent @event)
        {

            // Contact is loaded with the purchase because every new charge and expense is created
            // for purchase.Contact.
            var purchase = _storage.Purchase.Include(p => p.Contact).FirstOrDefault(p => p.Id == @event.PurchaseId);

            if (purchase != null)
            {
                // All existing charges of this purchase are marked for removal first, so the
                // event's Charges array becomes the full set.
                var charges = _storage.BonusCharge.Where(b => b.Purchase == purchase);
                _storage.BonusCharge.RemoveRange(charges);

                foreach (var charge in @event.Charges)
                {
                    var bonusType = _storage.BonusType.Find(charge.BonusTypeId);
                    _storage.BonusCharge.Add(new DB.Model.BonusCharge(
                        charge.Id, purchase.Contact, charge.Amount, charge.StartDate, charge.FinishDate, bonusType));
                }

                // Expense ids that are not found are skipped.
                foreach (var removedExpenseId in @event.RemovedExpenseIds)
                {
                    var rec = _storage.BonusExpense.Find(removedExpenseId);
                    if (rec != null)
                    {
                        _storage.BonusExpense.Remove(rec);
                    }
                }

                foreach (var expense in @event.NewExpenses)
                {
                    var bonusType = _storage.BonusType.Find(expense.BonusTypeId);
                    var record = new DB.Model.BonusExpense(expense.Id, purchase.Contact, expense.Amount, expense.Date, bonusType, purchase);
                    _storage.BonusExpense.Add(record);
                }
            }

            _storage.SaveChanges();
        }
    }

}
