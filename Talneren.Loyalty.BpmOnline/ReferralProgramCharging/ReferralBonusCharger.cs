/*
 * Charges loyalty bonuses to both sides of a referral, either when a referral promo code is used
 * or when an invited contact makes a purchase. Both public handlers first check that some referral
 * program has the launched status. They then find the program id, from the promo code or from the
 * buyer's inviter, and pass it to ChargeBonusByReferralProgram. That method reads JSON bonus rules
 * from PromotionFrom and PromotionTo, turns each matching rule into a ReferralBonusChargement via
 * CreateChargement, and saves it as an SmrBonusMovement record through Charge. The only shared
 * state is the UserConnection given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Common;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.ReferralProgramCharging
{
	public class ReferralBonusCharger
	{
		private readonly UserConnection _userConnection;
		public ReferralBonusCharger(UserConnection userConnection)
		{
			_userConnection = userConnection;
			
		}
		
		/// <summary>
		/// The inviting contact gets the PromotionFrom bonuses and the referral contact gets the
		/// PromotionTo bonuses. isChargementForPurchase decides which rules apply. Each matching
		/// rule becomes its own movement, so a program with no rule rows charges nothing.
		/// </summary>
		private void ChargeBonusByReferralProgram(Guid refProgId, Guid referralContactId, Guid invitingContactId, bool isChargementForPurchase)
		{
			List<string> promotionFrom = new List<string>(); //Список бонусов от приглашающего
			List<string> promotionTo = new List<string>(); //Список бонусов для приглашенного

			Select bonusFromSelect = (Select)new Select(_userConnection)
				.Column("Data")
				.From("PromotionFrom")
				.Where("PromoId").IsEqual(Column.Parameter(refProgId));

			Select bonusToSelect = (Select)new Select(_userConnection)
				.Column("Data")
				.From("PromotionTo")
				.Where("PromoId").IsEqual(Column.Parameter(refProgId));

			// Both readers are fully drained into lists before any entity is saved, so no reader
			// is still open while Charge writes.
			using (DBExecutor executor = _userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = bonusFromSelect.ExecuteReader(executor)) {
					while (dataReader.Read()) {
						promotionFrom.Add(DBUtilities.GetColumnValue<string>(dataReader, "Data"));
					}
				}
			}
			using (DBExecutor executor = _userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = bonusToSelect.ExecuteReader(executor)) {
					while (dataReader.Read()) {
						promotionTo.Add(DBUtilities.GetColumnValue<string>(dataReader, "Data"));
					}
				}
			}
			
			foreach (var data in promotionFrom) {
				// The non-generic call yields a dynamic JSON object. If a row lacks the
				// chargebonus members read in CreateChargement, it fails at runtime, and the rows
				// after it in this loop are not charged.
				var dataParsed = JsonConvert.DeserializeObject(data);
				ReferralBonusChargement referCharge = CreateChargement(invitingContactId, dataParsed, isChargementForPurchase);
				if (referCharge != null) {
					Charge(referCharge);
				}
			}
			
			foreach (var data in promotionTo) {
				var dataParsed = JsonConvert.DeserializeObject(data);
				ReferralBonusChargement referCharge = CreateChargement(referralContactId, dataParsed, isChargementForPurchase);
				if (referCharge != null) {
					Charge(referCharge);
				}
			}
		}
		
		/// <summary>
		/// Returns null when the rule's amountType does not fit the event kind, and the caller then
		/// skips it.
		/// </summary>
		private ReferralBonusChargement CreateChargement(Guid contactId, dynamic data,
		                                                 bool isChargementForPurchase) {
			ReferralBonusChargement returnReferralBonusChargement = new ReferralBonusChargement();
			
			int amountType = Convert.ToInt32(data.chargebonus.amountType);
			
			// Since && binds tighter than ||, amountType 0 applies only to promo code use and 1
			// only to purchases. For example, amountType 1 with isChargementForPurchase false
			// returns null, and any other amountType always returns null.
			if (amountType == 0 && !isChargementForPurchase || amountType == 1 && isChargementForPurchase) {
				returnReferralBonusChargement.ContactId = contactId;
				double amount = Convert.ToDouble(data.chargebonus.amount);
				returnReferralBonusChargement.BonusAmount = amount;
				// The movement name embeds the amount, so an amount of 150 gives "Начисление -
				// 150".
				returnReferralBonusChargement.BonusName = string.Format("Начисление - {0}", amount);
				returnReferralBonusChargement.MovementOperationId = Constants.BonusMovementOperation.Accrual;
				returnReferralBonusChargement.BonusSourceId = Constants.BonusSource.ReferralProgram;
				returnReferralBonusChargement.BonusTypeId =  new Guid(data.chargebonus.bonusType.value.ToString());
				// DateTime.Parse reads the activation date using the current culture's format
				// rules.
				DateTime startDate = DateTime.Parse(data.chargebonus.activation.date.ToString());
				returnReferralBonusChargement.StartDate = startDate;
				int period = Convert.ToInt32(data.chargebonus.expiration.period.period);
				int periodType = Convert.ToInt32(data.chargebonus.expiration.period.type);

				// periodType 0 counts months and any other value counts days. With period 3, the
				// finish date is three months after the start for type 0 and three days after it
				// for type 1.
				returnReferralBonusChargement.FinishDate = (periodType == 0)
					? startDate.AddMonths(period)
					: startDate.AddDays(period);
			}
			else {
				return null;
			}
			return returnReferralBonusChargement;
		}
		
		private void Charge(ReferralBonusChargement referralBonusChargement) {
			Entity bonusMovement = _userConnection.EntitySchemaManager.GetInstanceByName("SmrBonusMovement").CreateEntity(_userConnection);
			// With admin rights off, the save is subject to the current user's access rights.
			bonusMovement.UseAdminRights = false;
			bonusMovement.SetDefColumnValues();
			bonusMovement.SetColumnValue("ContactId", referralBonusChargement.ContactId);
			bonusMovement.SetColumnValue("TypeId", referralBonusChargement.BonusTypeId);
			bonusMovement.SetColumnValue("MovementOperationId", referralBonusChargement.MovementOperationId);
			bonusMovement.SetColumnValue("StartDate", referralBonusChargement.StartDate);
			bonusMovement.SetColumnValue("FinishDate", referralBonusChargement.FinishDate);
			bonusMovement.SetColumnValue("Name", referralBonusChargement.BonusName);
			bonusMovement.SetColumnValue("Amount", referralBonusChargement.BonusAmount);
			bonusMovement.SetColumnValue("SourceId", referralBonusChargement.BonusSourceId);
			bonusMovement.Save(true,true);
		}
		
		#region Обработка покупок
		
		/// <summary>
		/// Purchase path: the buyer is the referral contact. The program is found through the
		/// buyer's inviter's referral promo code, and nothing is charged if any lookup comes back
		/// empty.
		/// </summary>
		public void HandlePurchaseByReferral (global::Talneren.Loyalty.IntegrationEvents.Purchase.PurchaseCreatedEvent purchaseCreatedEvent) {
			if (!HasActiveReferralProgramm()) {
				return;
			}
			var refProgId = GetReferralByContact(purchaseCreatedEvent.ContactId);
			if (refProgId == Guid.Empty) {
				return;
			}
			// The inviter is read again here because GetReferralByContact returns only the program
			// id.
			var inviteContactId = GetContactReferral(purchaseCreatedEvent.ContactId);
			if (inviteContactId == Guid.Empty) {
				return;
			}
			ChargeBonusByReferralProgram(refProgId, purchaseCreatedEvent.ContactId, inviteContactId, true);
		}
		
		#endregion
		
		# region Обработка промокодов
		
		/// <summary>
		/// Promo code path: the event itself supplies both contacts, so only the program has to be
		/// found.
		/// </summary>
		public void HandleReferralUsed(ReferralUsedEvent referralUsedEvent) 
		{
			if (!HasActiveReferralProgramm()) {
				return;
			}
			var refProgId = GetReferralByPromocode(referralUsedEvent.PromocodeId);
			if (refProgId == Guid.Empty) {
				return;
			}
			ChargeBonusByReferralProgram(refProgId, referralUsedEvent.ReferralId, referralUsedEvent.InvitingId, false);
		}
		
		/// <summary>
		/// Callers treat Guid.Empty as meaning there is no inviter.
		/// </summary>
		private Guid GetContactReferral(Guid contactId) {
			return ((Select)new Select(_userConnection)
				.Top(1)
				.Column("InvitedByContactId")
				.From("Contact")
				.Where("Id").IsEqual(Column.Parameter(contactId)))
				.ExecuteScalar<Guid>();
		}
		
		/// <summary>
		/// Joins the promo code to its pool and to the referral program that uses that pool. Only
		/// pools flagged IsReferral and launched programs match, and Top(1) keeps a single program
		/// if several match.
		/// </summary>
		public Guid GetReferralByPromocode(Guid promocodeId) {
			Select qSelect = (Select)new Select(_userConnection)
				.Top(1)
				.Column("SmrReferralProgram", "Id")
				.From("SmrPromocode")
				.InnerJoin("SmrPromocodePool").On("SmrPromocodePool", "Id").IsEqual("SmrPromocode", "PoolId")
				.InnerJoin("SmrReferralProgram").On("SmrReferralProgram", "ReferralPoolPromoId").IsEqual("SmrPromocodePool",
				                                                                                        "Id")
				.Where("SmrPromocodePool", "IsReferral").IsEqual(Column.Parameter(true))
				.And("SmrPromocode", "Id").IsEqual(Column.Parameter(promocodeId))
				.And("SmrReferralProgram", "StatusId").IsEqual(Column.Parameter(Constants.PromoStatus.Launched));
			// Adds no-lock hints so this read does not wait on locks held by other transactions.
			HintsHelper.SpecifyNoLockHints(qSelect, true);
			return qSelect.ExecuteScalar<Guid>();
		}
		
		/// <summary>
		/// Walks from the contact to its inviter (cc), then through the inviter's promo codes and
		/// their pool, to the program.
		/// </summary>
		private Guid GetReferralByContact(Guid contactId) {
			Select qSelect = (Select)new Select(_userConnection)
				.Top(1)
				.Column("SmrReferralProgram", "Id")
				.From("Contact").As("c")
				.InnerJoin("Contact").As("cc").On("c", "InvitedByContactId").IsEqual("cc", "Id")
				.InnerJoin("SmrPromocode").As("p").On("p", "ContactId").IsEqual("cc", "Id")
				.InnerJoin("SmrPromocodePool").On("SmrPromocodePool", "Id").IsEqual("p", "PoolId")
				.InnerJoin("SmrReferralProgram").On("SmrReferralProgram", "ReferralPoolPromoId").IsEqual("SmrPromocodePool",
				                                                                                        "Id")
				.Where("SmrPromocodePool", "IsReferral").IsEqual(Column.Parameter(true))
				.And("c", "Id").IsEqual(Column.Parameter(contactId))
				.And("SmrReferralProgram", "StatusId").IsEqual(Column.Parameter(Constants.PromoStatus.Launched));
			HintsHelper.SpecifyNoLockHints(qSelect, true);
			return qSelect.ExecuteScalar<Guid>();
		}
		#endregion
		
		/// <summary>
		/// Counts launched programs, and a count above zero lets either handler proceed.
		/// </summary>
		bool HasActiveReferralProgramm() {
			Select selectActiveReferral = (Select)new Select(_userConnection)
				.From("SmrReferralProgram")
				.Column(Func.Count("Id"))
				.Where("StatusId").IsEqual(Column.Parameter(Constants.PromoStatus.Launched));
			HintsHelper.SpecifyNoLockHints(selectActiveReferral, true);
			return selectActiveReferral.ExecuteScalar<int>() > 0;
		}
		
		
	
	}
}
