/*
 * Records loyalty purchases in the bpm database from three integration events: a new purchase, an
 * update to it and its completion. Each handler takes the purchase id from RecordId, or from
 * PurchaseId when RecordId is empty. It writes rows inside one ReadUncommitted transaction,
 * commits, then runs custom-field and entity-handler callbacks. After the connection is released,
 * a second try block uses promo codes, recalculates bonus balances and runs achievement checks;
 * errors there are only logged. Creation is skipped when the purchase already exists. Update and
 * completion log an error when it is missing. Update replaces child rows by deleting them and
 * inserting again.
 */
using Common.Logging;
using Talneren.Common.Events;
using Talneren.Loyalty.Achievements;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Talneren.Loyalty.BpmOnline.Services.ChargeBonus;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;
using Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.Segments;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents.Purchase
{
	public class PurchaseEventHandler :
		IIntegrationEventHandler<PurchaseCreatedEvent>,
		IIntegrationEventHandler<PurchaseUpdatedEvent>,
		IIntegrationEventHandler<PurchaseCompletedEvent>
	{
		private readonly IChargeBonusNamingService _chargeBonusNamingService;
		private readonly ICustomFieldService _customFieldService;
		private readonly IContactBonusBalanceUpdateService _contactBonusBalanceUpdateService;
		private readonly AchievementProgressChecker _achievementProgress;
		private readonly IRewardService _rewardService;
		/// <summary>
		/// The logger is not injected; it is looked up by the name "Loyalty" in the constructor.
		/// </summary>
		private readonly ILog _logger;
		private readonly ICallEntityHandlersService _callEntityHandlersService;
		/// <summary>
		/// The connection is read from the handler connection once, at construction, and every
		/// query and entity in this class goes through it.
		/// </summary>
		private readonly UserConnection _userConnection;
		private readonly IUpdateSegmentService _updateSegmentService;

		public PurchaseEventHandler(
			IChargeBonusNamingService chargeBonusNamingService,
			ICustomFieldService customFieldService,
			IContactBonusBalanceUpdateService contactBonusBalanceUpdateService,
			AchievementProgressChecker achievementProgress,
			IRewardService rewardService,
			ICallEntityHandlersService callEntityHandlersService,
			IHandlerUserConnection handlerUserConnection,
			IUpdateSegmentService updateSegmentService)
		{
			_chargeBonusNamingService = chargeBonusNamingService;
			_customFieldService = customFieldService;
			_contactBonusBalanceUpdateService = contactBonusBalanceUpdateService;
			_achievementProgress = achievementProgress;
			_rewardService = rewardService;
			_logger = LogManager.GetLogger("Loyalty");
			_callEntityHandlersService = callEntityHandlersService;
			_updateSegmentService = updateSegmentService;
			_userConnection = handlerUserConnection.UserConnection;
		}

		/// <summary>
		/// Does nothing, and logs nothing, when a purchase with this id already exists, so a
		/// repeated event creates no duplicate. Inside the transaction the purchase row is written
		/// first, then product lines, bonus charges, expenses, payments, promo-code links and the
		/// contact's last purchase.
		/// </summary>
		public void Handle(PurchaseCreatedEvent @event)
		{
			// For example, if RecordId is Guid.Empty and PurchaseId is X, every row below is keyed
			// by X.
			var purchaseId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PurchaseId;
			// The existence check runs before the transaction is opened and is not passed its
			// executor.
			if (IsPurchaseNotExists(purchaseId))
			{
				using (var dbExecutor = _userConnection.EnsureDBConnection())
				{
					dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
					try
					{
						var purchaseEntity = InsertPurchase(@event, dbExecutor);
						var updatedEntities = new List<Entity> { purchaseEntity };
						// Charges and expenses may be null because their helpers return early, but
						// products, payments and promo codes are iterated directly.
						updatedEntities.AddRange(InsertProducts(@event.Products, purchaseId, dbExecutor));
						InsertBonusCharges(@event.Charges, purchaseId, @event.ContactId, dbExecutor);
						InsertBonusExpenses(@event.Expenses, purchaseId, @event.ContactId, dbExecutor);
						updatedEntities.AddRange(InsertPayments(purchaseId, @event.Payments, dbExecutor));
						InsertPromoCodes(@event.PromoCodes, purchaseId, dbExecutor);
						SetLastPurchase(purchaseId, @event.ContactId, dbExecutor);
						dbExecutor.CommitTransaction();
						// Custom-field handling and entity handlers run only after the commit.
						// They receive the purchase entity, product-line entities, any newly
						// created catalog Product entities and payment entities. Bonus movements
						// and promo-code links are written with raw inserts and are not in this
						// list.
						_customFieldService.HandleOnPurchaseCreated(purchaseEntity, @event.CustomFields);
						_callEntityHandlersService.CallHandlers(updatedEntities);

						if (@event.Status == PurchaseStatus.Completed)
						{
							// Segments are recalculated at creation only when the purchase arrives
							// already Completed; otherwise this happens in the completion handler.
							UpdateSegments(@event.ContactId);
						}
					}
					catch
					{
						dbExecutor.RollbackTransaction();
						throw;
					}
				}

				// Errors from here on are logged and not rethrown, so the committed purchase stays
				// in place even if rewards or balances fail.
				try
				{
					if (@event.Status == PurchaseStatus.Completed)
					{
						// Promo codes are marked used, with the event date, only for purchases
						// that arrive already completed.
						UsePromocodes(@event.PromoCodes, purchaseId, @event.Date);
					}

					// Expenses are not passed here, so only the bonus types of charges and of
					// bonus payments are recalculated.
					UpdateContactBonusBalance(@event.ContactId, @event.Charges, @event.Payments);
					_achievementProgress.Run(@event.ContactId);
				}
				catch (Exception e)
				{
					_logger.Error(e.ToString());
				}
			}
		}

		/// <summary>
		/// Overwrites the contact's LastPurchaseId with this purchase without comparing dates, so
		/// the most recently handled purchase wins.
		/// </summary>
		private void SetLastPurchase(Guid purchaseId, Guid contactId, DBExecutor dbExecutor)
		{
			new Update(_userConnection, "Contact")
				.Set("LastPurchaseId", Column.Parameter(purchaseId))
				.Where("Id")
				.IsEqual(Column.Parameter(contactId))
				.Execute(dbExecutor);
		}

		private void UsePromocodes(Guid[] promocodes, Guid purchaseId, DateTime date)
		{
			// Skips the reward service call when the purchase has no promo codes.
			if (promocodes.Length == 0)
			{
				return;
			}

			_rewardService.UsePromocodes(promocodes, purchaseId, date);
		}

		/// <summary>
		/// Each id gets its own insert into the link table, with no de-duplication here.
		/// </summary>
		private void InsertPromoCodes(Guid[] promoCodesIds, Guid purchaseId, DBExecutor dbExecutor)
		{
			foreach (var promocodeId in promoCodesIds)
			{
				InsertPromoCodeInPurchase(purchaseId, promocodeId, dbExecutor);
			}
		}

		private void InsertPromoCodeInPurchase(Guid purchaseId, Guid promoCode, DBExecutor dbExecutor)
		{
			new Insert(_userConnection)
				.Into("SmrPromocodeInPurchase")
				.Set("PurchaseId", Column.Parameter(purchaseId))
				.Set("PromocodeId", Column.Parameter(promoCode))
				.Execute(dbExecutor);
		}

		/// <summary>
		/// Only the event collections that are non-null replace their child rows; a null collection
		/// leaves the stored rows untouched. Promo codes are replaced on every update, with no null
		/// check.
		/// </summary>
		public void Handle(PurchaseUpdatedEvent @event)
		{
			var purchaseId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PurchaseId;
			var purchase = FindPurchase(purchaseId);
			if (purchase != null)
			{
				using (var dbExecutor = _userConnection.EnsureDBConnection())
				{
					dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
					try
					{
						var updatedEntities = new List<Entity>();
						if (@event.Products != null)
						{
							updatedEntities.AddRange(UpdateProducts(purchaseId, @event.Products, dbExecutor));
						}

						if (@event.Payments != null)
						{
							updatedEntities.AddRange(UpdatePayments(purchaseId, @event.Payments, dbExecutor));
						}

						if (@event.Expenses != null)
						{
							// Expense movements are tied to the contact stored on the purchase,
							// not to a contact from the event.
							UpdateExpenses(purchaseId, @event.Expenses, purchase.ContactId, dbExecutor);
						}

						// The purchase row is updated after its children, and its entity is added
						// last to the handler list.
						var purchaseEntity = UpdatePurchase(@event, dbExecutor);
						updatedEntities.Add(purchaseEntity);
						UpdatePromoCodes(purchaseId, @event.PromoCodes, dbExecutor);
						dbExecutor.CommitTransaction();
						_customFieldService.HandleOnPurchaseUpdated(purchaseEntity, @event.CustomFields);
						_callEntityHandlersService.CallHandlers(updatedEntities);
					}
					catch
					{
						dbExecutor.RollbackTransaction();
						throw;
					}
				}

				try
				{
					if (@event.Payments != null)
					{
						// Charges are passed as null, so only bonus types that appear in the new
						// bonus payments are recalculated.
						UpdateContactBonusBalance(purchase.ContactId, null, @event.Payments);
					}

					_achievementProgress.Run(purchase.ContactId);
				}
				catch (Exception e)
				{
					_logger.Error(e.ToString());
				}
			}
			else
			{
				// A missing purchase is only logged; the event is not retried or rethrown from
				// here.
				_logger.Error($"Purchase update error: purchase not found - {purchaseId}");
			}
		}

		/// <summary>
		/// Marks an existing purchase Completed with the event date and inserts its bonus charges,
		/// then updates segments. The promo codes it uses are those stored as links at creation or
		/// at the last update, read back from the link table.
		/// </summary>
		public void Handle(PurchaseCompletedEvent @event)
		{
			var purchaseId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PurchaseId;
			var purchase = FindPurchase(purchaseId);
			if (purchase != null)
			{
				using (var dbExecutor = _userConnection.EnsureDBConnection())
				{
					dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
					try
					{
						var purchaseEntity = CompletePurchase(purchaseId, @event.Date, dbExecutor);
						InsertBonusCharges(@event.Charges, purchaseId, purchase.ContactId, dbExecutor);
						dbExecutor.CommitTransaction();
						_callEntityHandlersService.CallHandlers(purchaseEntity);
						// Segment update runs inside the transactional try, so an exception here
						// goes to the catch and is rethrown.
						UpdateSegments(purchase.ContactId);
					}
					catch
					{
						dbExecutor.RollbackTransaction();
						throw;
					}
				}

				try
				{
					var promoCodes = FindPurchasePromoCodes(purchaseId);
					UsePromocodes(promoCodes, purchaseId, @event.Date);
					// Payments are null here, so only the bonus types of the completion charges
					// are recalculated.
					UpdateContactBonusBalance(purchase.ContactId, @event.Charges, null);
					_achievementProgress.Run(purchase.ContactId);
				}
				catch (Exception e)
				{
					_logger.Error(e.ToString());
				}
			}
			else
			{
				_logger.Error($"Purchase completed error: purchase not found - {purchaseId}");
			}
		}

		private void UpdateSegments(Guid contactId)
		{
			_updateSegmentService.UpdateContactInSegments(contactId);
		}

		/// <summary>
		/// Returns the promocode ids linked to the purchase, or an empty array when there are none,
		/// which UsePromocodes then skips. The read uses no-lock hints on its own connection,
		/// outside any transaction.
		/// </summary>
		private Guid[] FindPurchasePromoCodes(Guid purchaseId)
		{
			var promocodes = new List<Guid>();
			var query = new Select(_userConnection)
								.From("SmrPromocodeInPurchase")
								.Column("PromocodeId")
								.Where("PurchaseId").IsEqual(Column.Parameter(purchaseId)) as Select;
			HintsHelper.SpecifyNoLockHints(query, true);
			using (var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (var reader = query.ExecuteReader(dbExecutor))
				{
					while (reader.Read())
					{
						promocodes.Add(reader.GetGuid(0));
					}
				}
			}
			return promocodes.ToArray();
		}

		/// <summary>
		/// Returns a holder with only the purchase's ContactId, or null when no SmrPurchase row has
		/// this id.
		/// </summary>
		private PurchaseDto FindPurchase(Guid purchaseId)
		{
			var query = new Select(_userConnection)
								.From("SmrPurchase")
								.Column("ContactId")
								.Where("Id")
								.IsEqual(Column.Parameter(purchaseId)) as Select;
			HintsHelper.SpecifyNoLockHints(query, true);
			using (var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (var reader = query.ExecuteReader(dbExecutor))
				{
					if (reader.Read())
					{
						return new PurchaseDto { ContactId = reader.GetGuid(0) };
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Deletes all payment rows of the purchase, then inserts each given payment. An empty
		/// array therefore clears the payments. The new entities are returned for the entity
		/// handlers.
		/// </summary>
		private IList<Entity> UpdatePayments(Guid purchaseId, PaymentDto[] payments, DBExecutor dbExecutor)
		{
			RemovePayments(purchaseId, dbExecutor);
			var paymentEntities = new List<Entity>();
			foreach (var payment in payments)
			{
				paymentEntities.Add(InsertPayment(payment, purchaseId, dbExecutor));
			}

			return paymentEntities;
		}

		/// <summary>
		/// Replaces expenses only: the delete is limited to movements with Purchase source and
		/// Expense operation, so accrual charges of the same purchase are kept.
		/// </summary>
		private void UpdateExpenses(Guid purchaseId, BonusExpenseDto[] expenses, Guid contactId, DBExecutor dbExecutor)
		{
			RemoveExpenses(purchaseId, dbExecutor);
			foreach (var expense in expenses)
			{
				InsertBonusExpense(expense, purchaseId, contactId, dbExecutor);
			}
		}

		private void RemoveExpenses(Guid purchaseId, DBExecutor dbExecutor)
		{
			new Delete(_userConnection)
				.From("SmrBonusMovement")
				.Where("PurchaseId").IsEqual(Column.Parameter(purchaseId))
				.And("SourceId").IsEqual(Column.Parameter(Constants.BonusSource.Purchase))
				.And("MovementOperationId").IsEqual(Column.Parameter(Constants.BonusMovementOperation.Expense))
				.Execute(dbExecutor);
		}

		/// <summary>
		/// Deletes all product lines, then inserts them again through InsertProducts, which may
		/// also create missing catalog products.
		/// </summary>
		private IList<Entity> UpdateProducts(Guid purchaseId, PurchaseProductDto[] products, DBExecutor dbExecutor)
		{
			RemoveProducts(purchaseId, dbExecutor);
			return InsertProducts(products, purchaseId, dbExecutor);
		}

		private void UpdatePromoCodes(Guid purchaseId, Guid[] promoCodes, DBExecutor dbExecutor)
		{
			RemovePromoCodes(purchaseId, dbExecutor);
			InsertPromoCodes(promoCodes, purchaseId, dbExecutor);
		}

		/// <summary>
		/// Maps the event status to a status record id. Any value other than PartiallyPaid,
		/// Canceled or Completed maps to New.
		/// </summary>
		private Guid GetStatus(PurchaseStatus status)
		{
			switch (status)
			{
				case PurchaseStatus.PartiallyPaid:
					return Constants.PurchaseStatus.PartiallyPaid;
				case PurchaseStatus.Canceled:
					return Constants.PurchaseStatus.Canceled;
				case PurchaseStatus.Completed:
					return Constants.PurchaseStatus.Completed;
				default:
					return Constants.PurchaseStatus.New;
			}
		}

		private void RemovePayments(Guid purchaseId, DBExecutor dbExecutor)
		{
			new Delete(_userConnection)
				.From("SmrPaymentInPurchase")
				.Where("SmrPurchaseId").IsEqual(Column.Parameter(purchaseId))
				.Execute(dbExecutor);
		}

		private void RemoveProducts(Guid purchaseId, DBExecutor dbExecutor)
		{
			new Delete(_userConnection)
				.From("SmrProductInPurchase")
				.Where("SmrPurchaseId").IsEqual(Column.Parameter(purchaseId))
				.Execute(dbExecutor);
		}

		private void RemovePromoCodes(Guid purchaseId, DBExecutor dbExecutor)
		{
			new Delete(_userConnection)
				.From("SmrPromocodeInPurchase")
				.Where("PurchaseId").IsEqual(Column.Parameter(purchaseId))
				.Execute(dbExecutor);
		}

		/// <summary>
		/// Same as UpdatePayments without the delete, used when the purchase is first created.
		/// </summary>
		private IList<Entity> InsertPayments(Guid purchaseId, PaymentDto[] payments, DBExecutor dbExecutor)
		{
			var paymentEntities = new List<Entity>();
			foreach (var payment in payments)
			{
				paymentEntities.Add(InsertPayment(payment, purchaseId, dbExecutor));
			}

			return paymentEntities;
		}

		/// <summary>
		/// The movement name comes from the naming service for an Expense and the amount. The row
		/// id is taken from the DTO, so an expense inserted again after RemoveExpenses keeps its
		/// id.
		/// </summary>
		private void InsertBonusExpense(BonusExpenseDto expense, Guid purchaseId, Guid contactId, DBExecutor dbExecutor)
		{
			var expenseName = _chargeBonusNamingService.GetName(Constants.BonusMovementOperation.Expense, expense.Amount);
			new Insert(_userConnection)
				.Into("SmrBonusMovement")
				.Set("Id", Column.Parameter(expense.Id))
				.Set("Name", Column.Parameter(expenseName))
				.Set("PurchaseId", Column.Parameter(purchaseId))
				.Set("Amount", Column.Parameter(expense.Amount))
				.Set("ExpenseDate", Column.Parameter(expense.Date))
				.Set("ContactId", Column.Parameter(contactId))
				.Set("MovementOperationId", Column.Parameter(Constants.BonusMovementOperation.Expense))
				.Set("SourceId", Column.Parameter(Constants.BonusSource.Purchase))
				.Set("TypeId", Column.Parameter(expense.BonusTypeId))
				.Execute(dbExecutor);
		}

		/// <summary>
		/// Writes an accrual movement with its promotion and its StartDate/FinishDate validity
		/// window, named by the naming service for an Accrual and the amount.
		/// </summary>
		private void InsertBonusCharge(BonusChargeDto bonusCharge, Guid purchaseId, Guid contactId, DBExecutor dbExecutor)
		{
			var chargeName = _chargeBonusNamingService.GetName(Constants.BonusMovementOperation.Accrual, bonusCharge.Amount);
			new Insert(_userConnection)
				.Into("SmrBonusMovement")
				.Set("Id", Column.Parameter(bonusCharge.Id))
				.Set("Name", Column.Parameter(chargeName))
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

		private void InsertBonusCharges(BonusChargeDto[] charges, Guid purchaseId, Guid contactId, DBExecutor dbExecutor)
		{
			// A null charge array is treated the same as an empty one: nothing is inserted.
			if (charges == null)
			{
				return;
			}

			foreach (var charge in charges)
			{
				InsertBonusCharge(charge, purchaseId, contactId, dbExecutor);
			}
		}

		private void InsertBonusExpenses(BonusExpenseDto[] expenses, Guid purchaseId, Guid contactId, DBExecutor dbExecutor)
		{
			if (expenses == null)
			{
				return;
			}

			foreach (var expense in expenses)
			{
				InsertBonusExpense(expense, purchaseId, contactId, dbExecutor);
			}
		}

		/// <summary>
		/// For each product, creates a placeholder catalog Product when its id is unknown, then the
		/// purchase line. Both entities are returned. For example, two products of which one is
		/// unknown yield three entities.
		/// </summary>
		private IList<Entity> InsertProducts(PurchaseProductDto[] products, Guid purchaseId, DBExecutor dbExecutor)
		{
			var productsEntities = new List<Entity>();
			foreach (var product in products)
			{
				if (IsProductNotExists(product.ProductId))
				{
					productsEntities.Add(InsertProduct(product));
				}

				productsEntities.Add(InsertProduct(product, purchaseId, dbExecutor));
			}

			return productsEntities;
		}

		/// <summary>
		/// Counts Product rows with this id. The query runs without the transaction's executor.
		/// </summary>
		private bool IsProductNotExists(Guid productId)
		{
			var elementsQuery = new Select(_userConnection)
				.Column(Func.Count("Id")).From("Product")
				.Where("Id").IsEqual(Column.Parameter(productId)) as Select;
			return elementsQuery.ExecuteScalar<int>() == 0;
		}

		/// <summary>
		/// Creates a catalog product named "unknown product " followed by the code. It is inserted
		/// through InsertEntity without the executor that the other inserts receive.
		/// </summary>
		private Entity InsertProduct(PurchaseProductDto product)
		{
			var productEntity = _userConnection.EntitySchemaManager.GetInstanceByName("Product").CreateEntity(_userConnection);
			productEntity.UseAdminRights = false;
			productEntity.SetDefColumnValues();
			productEntity.SetColumnValue("Id", product.ProductId);
			productEntity.SetColumnValue("Name", $"unknown product {product.Code}");
			productEntity.SetColumnValue("Code", product.Code);
			_callEntityHandlersService.InsertEntity(productEntity);
			return productEntity;
		}

		private bool IsPurchaseNotExists(Guid purchaseId)
		{
			var elementsQuery = new Select(_userConnection)
				.Column(Func.Count("Id")).From("SmrPurchase")
				.Where("Id").IsEqual(Column.Parameter(purchaseId)) as Select;
			return elementsQuery.ExecuteScalar<int>() == 0;
		}

		/// <summary>
		/// CompleteDate is set to the event date even when the purchase is not completed.
		/// CashdeskId is set only when non-empty, so the column keeps its default otherwise.
		/// </summary>
		private Entity InsertPurchase(PurchaseCreatedEvent @event, DBExecutor dbExecutor)
		{
			var purchaseId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PurchaseId;
			// Example: lines priced 100 with quantity 2 and 50 with quantity 1 give 250. Payments
			// of cash 100, bonuses 50 and card 30 give TotalPaid 130.
			var totalWithoutDiscounts = CountAmountWithoutDiscounts(@event.Products);
			var totalPaid = CountPaymentAmount(@event.Payments);
			var purchase = _userConnection.EntitySchemaManager.GetInstanceByName("SmrPurchase").CreateEntity(_userConnection);
			purchase.UseAdminRights = false;
			purchase.SetDefColumnValues();
			purchase.SetColumnValue("Id", purchaseId);
			purchase.SetColumnValue("ExternalId", @event.ExternalId);
			purchase.SetColumnValue("Number", @event.Number);
			purchase.SetColumnValue("Date", @event.Date);
			purchase.SetColumnValue("CompleteDate", @event.Date);
			purchase.SetColumnValue("ContactId", @event.ContactId);
			purchase.SetColumnValue("ShopId", @event.ShopId);
			purchase.SetColumnValue("Total", @event.Amount);
			purchase.SetColumnValue("TotalWithoutDiscounts", totalWithoutDiscounts);
			purchase.SetColumnValue("TotalPaid", totalPaid);
			purchase.SetColumnValue("StatusId", GetStatus(@event.Status));
			purchase.SetColumnValue("PaymentFormId", GetPaymentForm(@event.PaymentForm));
			purchase.SetColumnValue("DeliveryMethodId", GetDeliveryMethod(@event.DeliveryMethod));
			if (@event.CashdeskId != Guid.Empty)
			{
				purchase.SetColumnValue("CashdeskId", @event.CashdeskId);
			}

			// Custom fields are filled before the insert. HandleOnPurchaseCreated is called
			// separately after the commit.
			_customFieldService.FillCustomFields(purchase, @event.CustomFields);
			_callEntityHandlersService.InsertEntity(purchase, dbExecutor);
			return purchase;
		}

		private Entity InsertProduct(PurchaseProductDto product, Guid purchaseId, DBExecutor dbExecutor)
		{
			var productInPurchase = _userConnection.EntitySchemaManager.GetInstanceByName("SmrProductInPurchase").CreateEntity(_userConnection);
			productInPurchase.UseAdminRights = false;
			productInPurchase.SetDefColumnValues();
			productInPurchase.SetColumnValue("SmrPurchaseId", purchaseId);
			productInPurchase.SetColumnValue("ProductId", product.ProductId);
			productInPurchase.SetColumnValue("Price", product.Price);
			productInPurchase.SetColumnValue("Quantity", product.Quantity);
			productInPurchase.SetColumnValue("Amount", product.Amount);
			if (product.Discounts != null)
			{
				// The line's Discount is the sum of its discounts, for example 10 + 5 = 15; it
				// keeps its default when Discounts is null.
				productInPurchase.SetColumnValue("Discount", product.Discounts.Sum(d => d.Discount));
			}

			_customFieldService.FillCustomFields(productInPurchase, product.CustomFields);
			_callEntityHandlersService.InsertEntity(productInPurchase, dbExecutor);
			// Discount rows are written after the line and are linked to it by the line entity's
			// primary column value.
			InsertDiscountInPurchaseProduct(product.Discounts, productInPurchase.PrimaryColumnValue, dbExecutor);
			return productInPurchase;
		}

		/// <summary>
		/// Builds one multi-row insert with a Values() row per discount and runs it once. Null or
		/// empty input writes nothing.
		/// </summary>
		private void InsertDiscountInPurchaseProduct(ProductDiscountDto[] discounts, Guid productInPurchaseId,
			DBExecutor dbExecutor)
		{
			if (discounts == null || discounts.Length == 0)
			{
				return;
			}

			var insert = new Insert(_userConnection).Into("SmrDiscountInPurchaseProduct");
			foreach (var discount in discounts)
			{
				// Every discount type other than Promotion is stored as SpentBonus.
				var discountType = discount.Type == DiscountType.Promotion
					? Constants.DiscountType.Promotion
					: Constants.DiscountType.SpentBonus;
				insert.Values()
					.Set("ProductInPurchaseId", Column.Const(productInPurchaseId))
					.Set("Discount", Column.Parameter(discount.Discount))
					.Set("DiscountTypeId", Column.Const(discountType))
					.Set("PromotionId", Column.Const(discount.PromotionId))
					.Set("PromoCodeId", Column.Const(discount.PromoCodeId));
			}

			// An exception here is logged and swallowed, so it does not reach the caller's catch
			// and does not trigger a rollback.
			try
			{
				insert.Execute(dbExecutor);
			}
			catch (Exception e)
			{
				_logger.Error(e.ToString());
			}
		}

		/// <summary>
		/// The row id comes from the DTO. BonusTypeId is written only for bonus payments.
		/// </summary>
		private Entity InsertPayment(PaymentDto payment, Guid purchaseId, DBExecutor dbExecutor)
		{
			var paymentInPurchase = _userConnection.EntitySchemaManager.GetInstanceByName("SmrPaymentInPurchase").CreateEntity(_userConnection);
			paymentInPurchase.UseAdminRights = false;
			paymentInPurchase.SetDefColumnValues();
			paymentInPurchase.SetColumnValue("Id", payment.Id);
			paymentInPurchase.SetColumnValue("SmrPurchaseId", purchaseId);
			paymentInPurchase.SetColumnValue("PaymentMethodId", GetPaymentMethodId(payment.Type));
			paymentInPurchase.SetColumnValue("Amount", payment.Amount);
			if (payment.Type == PaymentType.Bonuses)
			{
				paymentInPurchase.SetColumnValue("BonusTypeId", payment.BonusTypeId);
			}
			_callEntityHandlersService.InsertEntity(paymentInPurchase, dbExecutor);
			return paymentInPurchase;
		}

		/// <summary>
		/// Sums price times quantity; discounts and each line's Amount are ignored.
		/// </summary>
		private double CountAmountWithoutDiscounts(PurchaseProductDto[] products)
		{
			return products.Sum(p => (p.Price * p.Quantity));
		}

		/// <summary>
		/// Only cash and credit-card payments count toward TotalPaid. Bonuses, gift cards, promo
		/// gift cards and payment orders are left out.
		/// </summary>
		private double CountPaymentAmount(PaymentDto[] payments)
		{
			return
				payments.Where(p => p.Type == PaymentType.Cash || p.Type == PaymentType.CreditCard)
					.Sum(p => p.Amount);
		}

		private Guid GetPaymentForm(PaymentForm paymentForm)
		{
			// Anything other than Credit or InstallmentPlan maps to FullPayment.
			switch (paymentForm)
			{
				case PaymentForm.Credit:
					return Constants.PaymentForm.Credit;
				case PaymentForm.InstallmentPlan:
					return Constants.PaymentForm.InstallmentPlan;
				default:
					return Constants.PaymentForm.FullPayment;
			}
		}

		private Guid GetDeliveryMethod(DeliveryMethod deliveryMethod)
		{
			// Anything other than Courier or TransportCompany maps to Pickup.
			switch (deliveryMethod)
			{
				case DeliveryMethod.Courier:
					return Constants.DeliveryMethod.Courier;
				case DeliveryMethod.TransportCompany:
					return Constants.DeliveryMethod.TransportCompany;
				default:
					return Constants.DeliveryMethod.Pickup;
			}
		}

		private Guid GetPaymentMethodId(PaymentType paymentType)
		{
			// Unlisted payment types fall back to the Cash method.
			switch (paymentType)
			{
				case PaymentType.Bonuses:
					return Constants.PaymentMethod.Bonuses;
				case PaymentType.Cash:
					return Constants.PaymentMethod.Cash;
				case PaymentType.CreditCard:
					return Constants.PaymentMethod.CreditCard;
				case PaymentType.GiftCard:
					return Constants.PaymentMethod.GiftCard;
				case PaymentType.PromoGiftCard:
					return Constants.PaymentMethod.PromoGiftCard;
				case PaymentType.PaymentOrder:
					return Constants.PaymentMethod.PaymentOrder;
				default:
					return Constants.PaymentMethod.Cash;
			}
		}

		/// <summary>
		/// Loads the full purchase entity, changes its fields and saves it through the entity
		/// handler service. Returns null when the entity is not found. Totals are recomputed only
		/// for collections present in the event. Date, ContactId, ShopId and CompleteDate are left
		/// unchanged.
		/// </summary>
		private Entity UpdatePurchase(PurchaseUpdatedEvent @event, DBExecutor dbExecutor)
		{
			var purchaseId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PurchaseId;
			var esqPurchase = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("SmrPurchase"))
			{
				UseAdminRights = false
			};
			esqPurchase.AddAllSchemaColumns();
			var purchase = esqPurchase.GetEntity(_userConnection, purchaseId);
			if (purchase != null)
			{
				var status = GetStatus(@event.Status);
				if (@event.Products != null)
				{
					var totalWithoutDiscounts = CountAmountWithoutDiscounts(@event.Products);
					purchase.SetColumnValue("TotalWithoutDiscounts", totalWithoutDiscounts);
				}

				if (@event.Payments != null)
				{
					var totalPaid = CountPaymentAmount(@event.Payments);
					purchase.SetColumnValue("TotalPaid", totalPaid);
				}

				purchase.SetColumnValue("Number", @event.Number);
				purchase.SetColumnValue("Total", @event.Amount);
				purchase.SetColumnValue("StatusId", status);
				purchase.SetColumnValue("PaymentFormId", GetPaymentForm(@event.PaymentForm));
				purchase.SetColumnValue("DeliveryMethodId", GetDeliveryMethod(@event.DeliveryMethod));
				_customFieldService.FillCustomFields(purchase, @event.CustomFields);
				_callEntityHandlersService.UpdateEntity(purchase, dbExecutor);
			}

			return purchase;
		}

		/// <summary>
		/// Loads the purchase with all columns, sets Completed and the completion date, and saves
		/// it through the entity handler service on the transaction's executor.
		/// </summary>
		private Entity CompletePurchase(Guid purchaseId, DateTime completeDate, DBExecutor dbExecutor)
		{
			var esqPurchase = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("SmrPurchase"))
			{
				UseAdminRights = false
			};
			esqPurchase.AddAllSchemaColumns();
			var purchase = esqPurchase.GetEntity(_userConnection, purchaseId);
			purchase.SetColumnValue("StatusId", Constants.PurchaseStatus.Completed);
			purchase.SetColumnValue("CompleteDate", completeDate);

			_callEntityHandlersService.UpdateEntity(purchase, dbExecutor);
			return purchase;
		}

		/// <summary>
		/// Collects the distinct bonus types from charges and from bonus payments, then
		/// recalculates the balance once per type. Example: charges of types A and A plus a bonus
		/// payment of type B and a cash payment give two calls, for A and B.
		/// </summary>
		private void UpdateContactBonusBalance(Guid contactId, BonusChargeDto[] charges, PaymentDto[] payments)
		{
			var types = new HashSet<Guid>();
			if (charges != null)
			{
				 types.AddRange(charges.Select(c => c.BonusTypeId));
			}

			if (payments != null)
			{
				types.AddRange(payments.Where(p => p.Type == PaymentType.Bonuses).Select(p => p.BonusTypeId));
			}

			foreach (var bonusType in types)
			{
				_contactBonusBalanceUpdateService.CalculateAndUpdateBonusBalance(contactId, bonusType);
			}
		}

		/// <summary>
		/// Holds only the contact id that FindPurchase reads for an existing purchase.
		/// </summary>
		private class PurchaseDto
		{
			public Guid ContactId { get; set; }
		}
	}
}
