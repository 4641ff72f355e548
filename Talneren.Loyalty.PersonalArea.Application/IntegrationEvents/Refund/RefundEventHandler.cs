/*
 * Applies a refund to the local copy of a purchase's bonus records. The charges tied to the
 * purchase are replaced wholesale by those carried in the event, expenses listed as removed are
 * deleted, and new expenses are added against the purchase and its contact. Every change is staged
 * on the shared storage and committed by one SaveChanges at the end, which runs even when the
 * purchase is not found.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Refund;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.Refund
{
    public class RefundEventHandler :
        IIntegrationEventHandler<RefundCreatedEvent>
    {
        private readonly IStorage _storage;

        public RefundEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(RefundCreatedEvent @event)
        {
            // Contact is loaded eagerly because each new charge and expense below is bound to
            // purchase.Contact.
            var purchase = _storage.Purchase.Include(p => p.Contact).FirstOrDefault(p => p.Id == @event.PurchaseId);
            if (purchase != null)
            {
                var charges = _storage.BonusCharge.Where(b => b.Purchase == purchase);
                // The stored charges are removed rather than merged, so the event's Charges list
                // becomes the full set of charges for this purchase after the save.
                _storage.BonusCharge.RemoveRange(charges);
                foreach (BonusChargeDto charge in @event.Charges)
                {
                    var type = _storage.BonusType.Find(charge.BonusTypeId);
                    _storage.BonusCharge.Add(new Domain.BonusCharge(charge.Id, purchase.Contact, charge.Amount, charge.StartDate, charge.FinishDate, type));
                }
                
                // Ids with no stored expense are skipped, so an expense already gone does not stop
                // the rest of the refund.
                foreach (var removedExpenseId in @event.RemovedExpenseIds)
                {
                    var removedExpense = _storage.BonusExpense.Find(removedExpenseId);
                    if (removedExpense != null)
                    {
                        _storage.BonusExpense.Remove(removedExpense);
                    }
                }
                foreach (var newExpense in @event.NewExpenses)
                {
                    var type = _storage.BonusType.Find(newExpense.BonusTypeId);
                    var expense = new Domain.BonusExpense(newExpense.Id, purchase.Contact, newExpense.Amount, newExpense.Date,
                        type, purchase);
                    _storage.BonusExpense.Add(expense);
                }
            }
            _storage.SaveChanges();
        }
    }
}
