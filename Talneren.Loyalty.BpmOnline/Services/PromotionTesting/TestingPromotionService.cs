/*
 * Runs a test purchase against the processing service. The purchase JSON is sent for calculation
 * and the returned discounts are applied to its products. The same purchase is then sent for
 * confirmation, now marked as testing, with a new id and one cash payment. Results are gathered
 * into CreatePurchaseResult, with bonus type names read from SmrBonusType and promotion ids looked
 * up by name in SmrPromotion. Any failed response or unsuccessful result stops the chain and is
 * recorded through SetError.
 */
using Common.Logging;
using Newtonsoft.Json;
using Talneren.Loyalty.BpmOnline.Services.Settings;
using Talneren.Loyalty.IntegrationEvents;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
	public class TestingPromotionService : ITestingPromotionService
	{
		private readonly ProcessingSettingsStorage _settingsStorage;
		private readonly UserConnection _userConnection;
		private readonly IProcessingRequestService _processingRequestService;

		public TestingPromotionService(
			ProcessingSettingsStorage settingsStorage,
			UserConnection userConnection,
			IProcessingRequestService processingRequestService)
		{
			_settingsStorage = settingsStorage;
			_userConnection = userConnection;
			_processingRequestService = processingRequestService;
		}

		public CreatePurchaseResult CreatePurchase(string purchaseJson)
		{
			var result = new CreatePurchaseResult();

			var settings = _settingsStorage.TestingSettingsLoad();
			// Without testing settings no request is sent, and the result is returned as
			// constructed.
			if (settings != null)
			{
				var calculateResponse = _processingRequestService.Send(settings, purchaseJson, Constants.ProcessingMethod.Calculate);
				if (calculateResponse.Success)
				{
					var calculateResult = JsonConvert.DeserializeObject<CalculateResultDto>(calculateResponse.Data);
					if (calculateResult.Success)
					{
						var bonusTypesNames = GetBonusTypesNames();

						result.Data = new CalculationData();

						// The confirm is rebuilt from the original purchase JSON rather than from
						// the calculation response.
						var confirm = JsonConvert.DeserializeObject<ConfirmDto>(purchaseJson);
						confirm.Id = Guid.NewGuid().ToString();
						confirm.IsTesting = true;

						result.Data.BonusBalances = ConvertBonusInfo(calculateResult.Data.BonusInfo, bonusTypesNames);
						// ApplyDiscounts lowers each product's Amount in place, so it must run
						// before the payment is built.
						result.Data.ProductDiscounts = ApplyDiscounts(confirm.Products, calculateResult.Data.ProductDiscounts);
						confirm.Payments = new PaymentDto[]
						{
							new PaymentDto
							{
								// The single cash payment covers the discounted total: products of
								// 100 and 50 with a discount of 20 on the first pay 130.
								Amount = confirm.Products.Sum(p => p.Amount),
								Type = PaymentType.Cash
							}
						};

						var confirmResponse = _processingRequestService.Send(settings, JsonConvert.SerializeObject(confirm), Constants.ProcessingMethod.Confirm);
						if (confirmResponse.Success)
						{
							var confirmResult = JsonConvert.DeserializeObject<ConfirmResultDto>(confirmResponse.Data);
							if (confirmResult.Success)
							{
								result.Data.ChargedBonuses = confirmResult.Data.ChargedBonuses;

								// Доставляем ID акций
								var promosIds = GetPromosIds(result);
								foreach (var productDiscount in result.Data.ProductDiscounts)
								{
									SetPromoId(productDiscount.Promotion, promosIds);
								}
								foreach (var charge in result.Data.ChargedBonuses)
								{
									// The indexer throws KeyNotFoundException if a charged bonus
									// type code is absent from SmrBonusType.
									charge.TypeName = bonusTypesNames[charge.Type];
									SetPromoId(charge.Promotion, promosIds);
								}

								result.IsSuccess = true;
							}
							else
							{
								result.SetError(confirmResult.Error);
							}
						}
						else
						{
							result.SetError(confirmResponse);
						}
					}
					else
					{
						result.SetError(calculateResult.Error);
					}
				}
				else
				{
					result.SetError(calculateResponse);
				}
			}

			return result;
		}

		private void SetPromoId(PromoDto promo, IDictionary<string, Guid> promosIds)
		{
			// A promotion whose name has no match keeps its existing Id.
			if (promo != null && promosIds.TryGetValue(promo.Name, out var promoId))
			{
				promo.Id = promoId;
			}
		}

		private IList<ProductDiscountDto> ApplyDiscounts(
			ProductDto[] products,
			List<CalculateProductDiscountDto> discounts)
		{
			// For each product with a matching discount entry, a parent row holds the total
			// discount, and one child row per single discount points to it through ParentId.
			// Products without an entry add no rows.
			var productDiscounts = new List<ProductDiscountDto>();
			foreach (var product in products)
			{
				var productDiscountId = Guid.NewGuid();
				// Only the first entry with the product's Index is used.
				var productDiscount = discounts.FirstOrDefault(x => x.Index == product.Index);
				if (productDiscount != null)
				{
					product.Amount -= productDiscount.Discount;
					productDiscounts.Add(new ProductDiscountDto
					{
						Id = productDiscountId,
						Index = product.Index,
						Discount = productDiscount.Discount
					});

					foreach (var discount in productDiscount.Discounts)
					{
						PromoDto promotion = null;

						if (discount.Promotion != null)
						{
							// Only the name is carried over; SetPromoId fills the id after
							// confirmation.
							promotion = new PromoDto
							{
								Name = discount.Promotion.Name
							};
						}

						productDiscounts.Add(new ProductDiscountDto
						{
							Id = Guid.NewGuid(),
							ParentId = productDiscountId,
							Index = product.Index,
							Discount = discount.Discount,
							PromoCode = discount.PromoCode?.Code,
							Type = discount.Type,
							Promotion = promotion
						});
					}
				}
			}
			return productDiscounts;
		}

		private IList<BonusBalanceDto> ConvertBonusInfo(IDictionary<string, BonusInfoDto> bonusInfo, IDictionary<string, string> bonusTypes)
		{
			var bonusBalances = new List<BonusBalanceDto>();

			foreach (var item in bonusInfo)
			{
				// An unknown code leaves TypeName null, since TryGetValue outputs the default on a
				// miss.
				bonusTypes.TryGetValue(item.Key, out var balanceTypeName);
				bonusBalances.Add(new BonusBalanceDto
				{
					TypeCode = item.Key,
					Balance = item.Value.Balance,
					TotalBalance = item.Value.TotalBalance,
					TypeName = balanceTypeName
				});
			}

			return bonusBalances;
		}

		private Dictionary<string, string> GetBonusTypesNames()
		{
			var bonusTypesNames = new Dictionary<string, string>();

			var select = new Select(_userConnection).Column("Code").Column("Name")
				.From("SmrBonusType") as Select;
			using (var dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						// If two rows share a Code, the row read later wins.
						bonusTypesNames[reader.GetString(0)] = reader.GetString(1);

					}
				}
			}
			return bonusTypesNames;
		}

		private Dictionary<string, Guid> GetPromosIds(CreatePurchaseResult createPurchase)
		{
			var promosNames = createPurchase.Data.ProductDiscounts.Where(d => d.Promotion != null).Select(d => d.Promotion.Name)
				.Concat(createPurchase.Data.ChargedBonuses.Where(c => c.Promotion != null).Select(c => c.Promotion.Name))
				.Distinct().ToList();

			var result = new Dictionary<string, Guid>();

			// The query is skipped when no discount or charge names a promotion.
			if (promosNames.Count > 0) {
				var select = new Select(_userConnection).Column("Id").Column("Name")
					.From("SmrPromotion")
					.Where("Name").In(Column.Parameters(promosNames)) as Select;
				using (var dbExecutor = _userConnection.EnsureDBConnection()) {
					using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
						while (reader.Read()) {
							// Promotions that share a name collapse to whichever row is read last.
							result[reader.GetString(1)] = reader.GetGuid(0);

						}
					}
				}
			}

			return result;
		}
	}
}
