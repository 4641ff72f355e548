/*
 * Reads and writes rows of the SmrBonusMovement entity. One select builder keeps only complete
 * accruals (with start and finish dates) and complete expenses (with an expense date), and can
 * narrow them to a contact and bonus type. One reader then groups the rows by contact, and within
 * each contact by type, into BonusMovementDto lists. Both the per-contact lookup and the
 * all-contacts lookup go through this pair. InsertBonusExpense writes a new expense row through
 * the entity layer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Talneren.Tools;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class BonusMovementStorage
	{
		private readonly UserConnection _userConnection;
		private readonly EntitySchema _bonusMovementSchema;
		public BonusMovementStorage(UserConnection userConnection) {
			_userConnection = userConnection;
			// The schema is found once per instance and reused by every InsertBonusExpense call.
			_bonusMovementSchema = _userConnection.EntitySchemaManager.FindInstanceByName("SmrBonusMovement");
		}
		
		/// <summary>
		/// Получить расходы и начисления бонусов для контакта
		/// </summary>
		public BonusMovementDto GetBonusesByContactId(Guid contactId, Guid typeId) {
			var select = GetBonusMovementSelect(contactId, typeId);

			// The select is already filtered by contact and type, so the dictionary holds at most
			// this contact with at most one DTO; FirstOrDefault checks the same keys again.
			if (GetBonusMovements(select).TryGetValue(contactId, out var contactBonusList)) {
				var contactBonus = contactBonusList.FirstOrDefault(b => b.ContactId == contactId && b.TypeId == typeId);
				if (contactBonus != null) {
					return contactBonus;
				}
			}
			// With no matching rows, the caller still gets empty, non-null Charges and Expenses
			// lists, so a balance computed from them is zero.
			return new BonusMovementDto {
				Charges = new List<ChargeDto>(),
				Expenses = new List<ExpenseDto>(),
				ContactId = contactId, TypeId = typeId
			};
		}
		
		/// <summary>
		/// Списание бонусов
		/// </summary>
		/// <param name="expense">Расход</param>
		public void InsertBonusExpense(AddedExpenseDto expense) {
			Entity bonusEntity = _bonusMovementSchema.CreateEntity(_userConnection);
			bonusEntity.UseAdminRights = false;
			bonusEntity.SetDefColumnValues();
			// Each call gets a fresh Id, so saving the same expense twice records two write-offs.
			bonusEntity.SetColumnValue("Id", Guid.NewGuid());
			bonusEntity.SetColumnValue("Amount", expense.Amount);
			bonusEntity.SetColumnValue("ContactId", expense.ContactId);
			bonusEntity.SetColumnValue("TypeId", expense.TypeId);
			bonusEntity.SetColumnValue("SourceId", expense.SourceId);
			bonusEntity.SetColumnValue("PurchaseId", expense.PurchaseId);
			bonusEntity.SetColumnValue("ExpenseDate", expense.Date);
			// This operation id marks the row as an expense. The read side uses it to put the
			// amount into Expenses instead of Charges.
			bonusEntity.SetColumnValue("MovementOperationId", Constants.BonusMovementOperation.Expense);
			bonusEntity.Save(false, true);
		}
		

		/// <summary>
		/// Получить все бонусы по начислениям и расходам
		/// </summary>
		public IDictionary<Guid, IList<BonusMovementDto>> GetBonusMovements() {
			return GetBonusMovements(GetBonusMovementSelect());
		}
		
		private Select GetBonusMovementSelect(Guid? contactId = null, Guid? typeId = null) {
			// Column order matters, because GetBonusMovements reads the results by ordinal 0 to 6
			// in exactly this order. Inside the block, AND binds tighter than OR, so a row passes
			// when it is an accrual with both dates or an expense with an expense date.
			var select = new Select(_userConnection)
					.From("SmrBonusMovement")
					.Column("Amount")
					.Column("StartDate")
					.Column("FinishDate")
					.Column("ContactId")
					.Column("TypeId")
					.Column("MovementOperationId")
					.Column("ExpenseDate")
					.Where("ContactId").Not().IsNull()
					.And("TypeId").Not().IsNull()
					.And().OpenBlock("MovementOperationId").IsEqual(Column.Const(Constants.BonusMovementOperation.Accrual))
					.And("StartDate").Not().IsNull()
					.And("FinishDate").Not().IsNull()
					.Or("MovementOperationId").IsEqual(Column.Const(Constants.BonusMovementOperation.Expense))
					.And("ExpenseDate").Not().IsNull()
					.CloseBlock()
				as Select;

			// These optional filters come after the closing block, so they apply to accruals and
			// expenses alike.
			if (contactId != null) {
				select.And("ContactId").IsEqual(Column.Parameter(contactId));
			}
			if (typeId != null) {
				select.And("TypeId").IsEqual(Column.Parameter(typeId));
			}
			select.SpecifyNoLockHints(true);
			return select;
		}
		
		/// <summary>
		/// Получить начисления и расходы бонусов из БД по селету
		/// </summary>
		/// <param name="select">Селект</param>
		/// <returns>Returns dictionary where key is a contactId and value is a list of BonusMovementDto</returns>
		private IDictionary<Guid, IList<BonusMovementDto>> GetBonusMovements(Select select) {
			var result = new Dictionary<Guid, IList<BonusMovementDto>>();
			using (var dbExecutor = _userConnection.EnsureDBConnection()) {
				using (var reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						var amount = Convert.ToDouble(reader.GetValue(0));
						var contactId = reader.GetGuid(3);
						var typeId = reader.GetGuid(4);
						var operationId = reader.GetGuid(5);
						// Rows are grouped by contact, then by bonus type within that contact's
						// list, so each contact/type pair gets one DTO whatever the row order.
						if (!result.TryGetValue(contactId, out var contactBonusList)) {
							contactBonusList = new List<BonusMovementDto>();
							result.Add(contactId, contactBonusList);
						}
						var contactBonus = 
							contactBonusList.FirstOrDefault(cb => cb.TypeId == typeId);
						if (contactBonus == null) {
							contactBonus = new BonusMovementDto {
								Charges = new List<ChargeDto>(),
								Expenses = new List<ExpenseDto>(),
								ContactId = contactId, TypeId = typeId
							};
							contactBonusList.Add(contactBonus);
						}
						// Dates are read only for the matching operation, because the select does
						// not require the other kind's date columns. For example, an expense row
						// reads ordinal 6 and never reads StartDate.
						if (operationId == Constants.BonusMovementOperation.Accrual) {
							var startDate = reader.GetDateTime(1);
							var endDate = reader.GetDateTime(2);
							contactBonus.Charges.Add(new ChargeDto {
								Amount = amount, StartDate = startDate, FinishDate = endDate
							});
						} else if (operationId == Constants.BonusMovementOperation.Expense) {
							var date = reader.GetDateTime(6);
							contactBonus.Expenses.Add(new ExpenseDto {
								Amount = amount, Date = date
							});
						}
					}
				}
			}
			return result;
		}
	}
}
