/*
 * Stores a refund received as an integration event and adjusts the bonus movements of the related
 * purchase. Handle does nothing if a refund with the id already exists. Otherwise, inside one
 * transaction, it inserts the refund and its product lines. When the purchase has a contact, it
 * also replaces the purchase's accrual movements with the event's charges and deletes and adds
 * expense movements. After commit it runs custom-field handling, the entity handlers for the
 * inserted rows, and a bonus balance recalculation for each charged bonus type. All inserts and
 * deletes share one DBExecutor, so a failure before commit rolls them back together.
 */
using Common.Logging;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.Refund;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Talneren.Loyalty.BpmOnline.Services.ChargeBonus;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents.Refund
{
    public class RefundCreatedEventHandler : IIntegrationEventHandler<RefundCreatedEvent>
    {
        #region Fields

        private readonly UserConnection _userConnection;

        /// <summary>
        /// Builds the Name column of each inserted bonus movement from the operation and the
        /// amount.
        /// </summary>
        private readonly IChargeBonusNamingService _chargeBonusNamingService;

        /// <summary>
        /// Recalculates a contact's stored balance for one bonus type, and is called only after
        /// commit.
        /// </summary>
        private readonly IContactBonusBalanceUpdateService _contactBonusBalanceUpdateService;

        private readonly ILog _logger;

        private readonly ICallEntityHandlersService _callEntityHandlersService;

        private readonly ICustomFieldService _customFieldService;

        #endregion

        #region Constructors

        public RefundCreatedEventHandler(
            IChargeBonusNamingService chargeBonusNamingService,
            IContactBonusBalanceUpdateService contactBonusBalanceUpdateService,
            ICallEntityHandlersService callEntityHandlersService,
            IHandlerUserConnection handlerUserConnection,
            ICustomFieldService customFieldService)
        {
            _userConnection = handlerUserConnection.UserConnection;
            _chargeBonusNamingService = chargeBonusNamingService;
            _contactBonusBalanceUpdateService = contactBonusBalanceUpdateService;
            _callEntityHandlersService = callEntityHandlersService;
            _customFieldService = customFieldService;
            _logger = LogManager.GetLogger("Loyalty");
        }

        #endregion

        #region Methods: Public
        public void Handle(RefundCreatedEvent @event)
        {
            // RecordId takes precedence and RefundId is the fallback. InsertRefund repeats this
            // choice, and both must agree, because product lines are linked to this id while the
            // refund row gets the id that InsertRefund picks.
            var refundId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.RefundId;       

            // An existing refund with this id means the event is skipped entirely, including
            // charge and balance changes, so a redelivered event is not applied twice.
            if (IsRefundNotExists(refundId))
            {

                // The using block disposes the executor, and every insert and delete below runs on
                // it so they commit or roll back as one unit.
                using (var dbExecutor = _userConnection.EnsureDBConnection())
                {
                    // ReadUncommitted lets reads in this transaction see rows that other
                    // transactions have not yet committed.
                    dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);

                    try
                    {
                        var refund = InsertRefund(@event, dbExecutor);

                        // The refund comes first, followed by its products, which is the order in
                        // which CallHandlers receives them.
                        var entityList = new List<Entity>() { refund };
                        entityList.AddRange(InsertProducts(refundId, @event.Products, dbExecutor));

                        // Read through _userConnection rather than dbExecutor. An empty id skips
                        // all bonus movement changes, so the refund and its products are stored
                        // without them.
                        var contactId = GetContactId(@event.PurchaseId);

                        if (contactId != Guid.Empty)
                        {
                            UpdateCharges(@event.PurchaseId, contactId, @event.Charges, dbExecutor);
                            UpdateExpenses(@event.PurchaseId, contactId, @event.NewExpenses, @event.RemovedExpenseIds, dbExecutor);
                        }

                        // Committing first means custom fields, entity handlers and balance
                        // updates run against rows that are already saved.
                        dbExecutor.CommitTransaction();

                        _customFieldService.HandleOnRefundCreated(refund, @event.CustomFields);

                        _callEntityHandlersService.CallHandlers(entityList);

                        if (contactId != Guid.Empty)
                        {
                            // Balances are recalculated only after the movements they depend on
                            // have been committed.
                            UpdateContactBonusBalance(contactId, @event.Charges);
                        }
                    }
                    catch
                    {
                        dbExecutor.RollbackTransaction();
                        // Rethrows so the caller sees the event handling as failed.
                        throw;
                    }
                }

            }
        }

        #endregion

        #region Methods: Private

        /// <summary>
        /// Deletes expense movements by id, then inserts the new ones, all on the caller's
        /// executor. Deletion matches by Id only and is not limited to this purchase. For example,
        /// two removed ids and one new expense delete those two rows and add one row that uses the
        /// expense's own Id, Amount and Date.
        /// </summary>
        private void UpdateExpenses(Guid purchaseId, Guid contactId, BonusExpenseDto[] newExpenses, Guid[] removedExpenseIds, DBExecutor dbExecutor)
        {
            // The length check avoids issuing a Delete with an empty IN list.
            if (removedExpenseIds.Length > 0)
            {
                new Terrasoft.Core.DB.Delete(_userConnection)
                    .From("SmrBonusMovement")
                    .Where("Id")
                    .In(Column.Parameters(removedExpenseIds))
                    .Execute(dbExecutor);
            }

            if (newExpenses.Length > 0)
            {
                foreach (var expense in newExpenses)
                {
                    var name = _chargeBonusNamingService.GetName(
                        Constants.BonusMovementOperation.Expense,
                        expense.Amount);

                    // Rows are tagged as Expense operations from a Purchase source and linked to
                    // the purchase, not to the refund.
                    new Terrasoft.Core.DB.Insert(_userConnection)
                           .Into("SmrBonusMovement")
                           .Set("Id", Column.Parameter(expense.Id))
                           .Set("Name", Column.Parameter(name))
                           .Set("PurchaseId", Column.Parameter(purchaseId))
                           .Set("Amount", Column.Parameter(expense.Amount))
                           .Set("ExpenseDate", Column.Parameter(expense.Date))
                           .Set("ContactId", Column.Parameter(contactId))
                           .Set("MovementOperationId", Column.Parameter(Constants.BonusMovementOperation.Expense))
                           .Set("SourceId", Column.Parameter(Constants.BonusSource.Purchase))
                           .Set("TypeId", Column.Parameter(expense.BonusTypeId))
                           .Execute(dbExecutor);
                }
            }
        }

        /// <summary>
        /// Inserts the products in input order and returns their entities for the handler call
        /// after commit. An empty array yields an empty list.
        /// </summary>
        private IList<Entity> InsertProducts(Guid refundId, RefundProductDto[] products, DBExecutor dbExecutor)
        {
            var productEntities = new List<Entity>();
            foreach (var product in products)
            {
                productEntities.Add(InsertProduct(product, refundId, dbExecutor));
            }
            return productEntities;
        }

        /// <summary>
        /// Counts refunds with this id. The count runs before the transaction starts, outside it.
        /// </summary>
        private bool IsRefundNotExists(Guid refundId)
        {
            var refundCount = new Terrasoft.Core.DB.Select(_userConnection)
                .Column(Func.Count("Id"))
                .From("SmrRefund")
                .Where("Id")
                .IsEqual(Column.Parameter(refundId))
                .ExecuteScalar<int>();

            return refundCount == 0;
        }

        /// <summary>
        /// Builds the SmrRefund entity from defaults, then the event's fields, then custom fields,
        /// and inserts it through the handler service on the shared executor.
        /// </summary>
        private Entity InsertRefund(RefundCreatedEvent @event, DBExecutor dbExecutor)
        {
            var refundId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.RefundId;
            var refundSchema = _userConnection.EntitySchemaManager.GetInstanceByName("SmrRefund");
            var refund = refundSchema.CreateEntity(_userConnection);

            refund.UseAdminRights = false;
            // Defaults are applied first so that the explicit values below, including Id, replace
            // them.
            refund.SetDefColumnValues();
            refund.SetColumnValue("Id", refundId);
            refund.SetColumnValue("SmrPurchaseId", @event.PurchaseId);
            refund.SetColumnValue("Number", @event.Number);
            refund.SetColumnValue("SmrRefundDate", @event.Date);
            refund.SetColumnValue("ShopId", @event.ShopId);

            // Custom fields are filled before the insert. HandleOnRefundCreated later runs on this
            // same entity after commit.
            _customFieldService.FillCustomFields(refund, @event.CustomFields);

            _callEntityHandlersService.InsertEntity(refund, dbExecutor);

            return refund;
        }

        /// <summary>
        /// Each product line gets default column values and is linked to the refund through
        /// SmrRefundId. Price, Quantity and Amount are stored as given, with no recomputation.
        /// </summary>
        private Entity InsertProduct(RefundProductDto product, Guid refundId, DBExecutor dbExecutor)
        {
            var productInRefundSchema = _userConnection.EntitySchemaManager.GetInstanceByName("SmrProductInRefund");
            var productInRefund = productInRefundSchema.CreateEntity(_userConnection);
            productInRefund.UseAdminRights = false;

            productInRefund.SetDefColumnValues();
            productInRefund.SetColumnValue("SmrRefundId", refundId);
            productInRefund.SetColumnValue("ProductId", product.ProductId);
            productInRefund.SetColumnValue("Price", product.Price);
            productInRefund.SetColumnValue("Quantity", product.Quantity);
            productInRefund.SetColumnValue("Amount", product.Amount);

            _callEntityHandlersService.InsertEntity(productInRefund, dbExecutor);

            return productInRefund;
        }

        /// <summary>
        /// Replaces rather than merges: every accrual movement of the purchase is deleted, then the
        /// event's charges are inserted. For example, a purchase with three accruals and an event
        /// carrying two charges ends with exactly those two, and null charges leave none.
        /// </summary>
        private void UpdateCharges(Guid purchaseId, Guid contactId, BonusChargeDto[] charges, DBExecutor dbExecutor)
        {
            RemoveCharges(purchaseId, dbExecutor);
            InsertBonusCharges(charges, purchaseId, contactId, dbExecutor);
        }

        private void InsertBonusCharges(BonusChargeDto[] charges, Guid purchaseId, Guid contactId, DBExecutor dbExecutor)
        {
            // A null charges array inserts nothing.
            if (charges != null)
            {
                foreach (var charge in charges)
                {
                    InsertBonusCharge(charge, purchaseId, contactId, dbExecutor);
                }
            }
        }

        private void InsertBonusCharge(BonusChargeDto bonusCharge, Guid purchaseId, Guid contactId, DBExecutor dbExecutor)
        {
            var name = _chargeBonusNamingService.GetName(
                Constants.BonusMovementOperation.Accrual,
                bonusCharge.Amount);

            // Accrual rows also carry the charge's promotion and its StartDate to FinishDate
            // window, which expense rows do not set.
            new Terrasoft.Core.DB.Insert(_userConnection)
                .Into("SmrBonusMovement")
                .Set("Id", Column.Parameter(bonusCharge.Id))
                .Set("Name", Column.Parameter(name))
                .Set("PurchaseId", Column.Parameter(purchaseId))
                .Set("Amount", Column.Parameter(bonusCharge.Amount))
                .Set("PromotionId", Column.Parameter(bonusCharge.PromotionId))
                .Set("StartDate", Column.Parameter(bonusCharge.StartDate))
                .Set("FinishDate", Column.Parameter(bonusCharge.FinishDate))
                .Set("ContactId", Column.Parameter(contactId))
                .Set("TypeId", Column.Parameter(bonusCharge.BonusTypeId))
                .Set("MovementOperationId", Column.Parameter(Constants.BonusMovementOperation.Accrual))
                .Set("SourceId", Column.Parameter(Constants.BonusSource.Purchase))
                .Execute(dbExecutor);
        }

        /// <summary>
        /// Only Accrual movements are deleted here. Expense movements of the purchase stay and are
        /// handled by UpdateExpenses.
        /// </summary>
        private void RemoveCharges(Guid purchaseId, DBExecutor dbExecutor)
        {
            new Terrasoft.Core.DB.Delete(_userConnection)
                .From("SmrBonusMovement")
                .Where("PurchaseId").IsEqual(Column.Parameter(purchaseId))
                .And("MovementOperationId").IsEqual(Column.Parameter(Constants.BonusMovementOperation.Accrual))
                .Execute(dbExecutor);
        }

        /// <summary>
        /// Returns the purchase's ContactId, and Handle treats Guid.Empty as meaning there is no
        /// contact.
        /// </summary>
        private Guid GetContactId(Guid purchaseId)
        {
            return new Terrasoft.Core.DB.Select(_userConnection)
                .Top(1)
                .Column("ContactId")
                .From("SmrPurchase")
                .Where("Id")
                .IsEqual(Column.Parameter(purchaseId))
                .ExecuteScalar<Guid>();
        }

        private void UpdateContactBonusBalance(Guid contactId, BonusChargeDto[] charges)
        {
            // Distinct makes each bonus type recalculate once. For example, charges of types A, A
            // and B give two recalculations. Types that appear only in expenses are not
            // recalculated here.
            var bonusTypeIds = (charges ?? Enumerable.Empty<BonusChargeDto>()).Select(c => c.BonusTypeId).Distinct();
            foreach (var bonusTypeId in bonusTypeIds)
            {
                // A failure for one type is logged and the loop moves on to the next, and the
                // error does not propagate because the data is already committed.
                try
                {
                    _contactBonusBalanceUpdateService.CalculateAndUpdateBonusBalance(contactId, bonusTypeId);
                }
                catch (Exception e)
                {
                    _logger.Error(e.ToString());
                }
            }
        }

        #endregion
    }
}
