/*
 * Reads promotion benefits stored as JSON in the Data column of SmrPurchaseBenefit, for one or
 * more promos at a time. GetBenefitsLikeDB returns the JSON as deserialized, with codes still as
 * strings, so callers can edit it and write it back. GetBenefits goes further and converts each
 * record into the typed PurchaseBenefitDto used in integration events. Both methods read every row
 * for the given promo ids, and a row that fails to deserialize or convert is logged and skipped
 * rather than failing the whole read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common.Logging;
using Newtonsoft.Json;
using Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Talneren.Loyalty.IntegrationEvents.Promo.AllowBonusPaymentBenefit;
using Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit;
using Talneren.Loyalty.IntegrationEvents.Promo.Conditions;
using Talneren.Loyalty.IntegrationEvents.Promo.DiscountBenefit;
using Talneren.Loyalty.IntegrationEvents.Promo.FixedPriceBenefit;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using ValidityType = Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit.ValidityType;
using PeriodType = Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit.PeriodType;
using DateType = Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit.DateType;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public class PromoBenefitStorage: IPromoBenefitStorage
    {
        private readonly UserConnection _userConnection;
        private readonly ILog _logger;

        public PromoBenefitStorage(UserConnection userConnection)
        {
            _userConnection = userConnection;
            _logger = LogManager.GetLogger("Loyalty");
        }

        /// <summary>
        /// An empty id list returns an empty array without querying; no ordering is applied, so
        /// benefits come back in whatever order the database returns them.
        /// </summary>
        public PurchaseBenefitDto[] GetBenefits(IList<Guid> promoIds)
        {
            var result = new List<PurchaseBenefitDto>(1);
            if (promoIds.Count > 0)
            {
                var select = new Select(_userConnection)
                    .From("SmrPurchaseBenefit")
                    .Column("Data")
                    .Where("PromoId").In(Column.Parameters(promoIds));

                using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
                {
                    using (IDataReader reader = select.ExecuteReader(dbExecutor))
                    {
                        while (reader.Read())
                        {
                            var data = reader.GetString(0);
                            // The try covers a single row, so a bad record costs only itself: the
                            // error is logged and the loop moves on to the next row.
                            try
                            {
                                var benefit = CreateBenefitDto(data);
                                result.Add(benefit);
                            }
                            catch (Exception exception)
                            {
                                _logger.Error(exception);
                            }
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Runs the same query as GetBenefits but stops at the raw BenefitDto, so string codes and
        /// absent parts stay as stored; IncreaseBonusChargeService edits these objects and
        /// serializes them back.
        /// </summary>
        public BenefitDto[] GetBenefitsLikeDB(IList<Guid> promoIds)
        {
            var result = new List<BenefitDto>(1);
            if (promoIds.Count > 0)
            {
                var select = new Select(_userConnection)
                    .From("SmrPurchaseBenefit")
                    .Column("Data")
                    .Where("PromoId").In(Column.Parameters(promoIds));

                using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
                {
                    using (IDataReader reader = select.ExecuteReader(dbExecutor))
                    {
                        while (reader.Read())
                        {
                            var data = reader.GetString(0);
                            try
                            {
                                var benefit = JsonConvert.DeserializeObject<BenefitDto>(data);
                                result.Add(benefit);
                            }
                            catch (Exception exception)
                            {
                                _logger.Error(exception);
                            }
                        }
                    }
                }
            }
            return result.ToArray();
        }

        private PurchaseBenefitDto CreateBenefitDto(string data)
        {
            var benefitDto = JsonConvert.DeserializeObject<BenefitDto>(data);
            return ConvertToBenefitDto(benefitDto);
        }

        /// <summary>
        /// Each code string is parsed with int.Parse and cast to its enum without a range check, so
        /// "9" becomes (BenefitType)9 even if no such member exists. A non-numeric code, or a
        /// missing AllowBonusPayment, ChargeBonus, Activation, Expiration, ConstCharge,
        /// PercentCharge or Discount part, throws, and GetBenefits then logs and skips the row.
        /// </summary>
        private PurchaseBenefitDto ConvertToBenefitDto(BenefitDto data)
        {
            // A missing activation date type defaults to "0" so that records without this field
            // still convert; this changes the input object in place.
            if (data.ChargeBonus.Activation.DateType == null)
            {
                data.ChargeBonus.Activation.DateType = "0";
            }

            // Some optional parts fall back instead of throwing: absent segments give Guid.Empty,
            // a missing discount amount type gives Absolute, and a missing set-using type gives
            // AndCombinationsAllowed.
            var result = new PurchaseBenefitDto
            {
                Type = (BenefitType)int.Parse(data.Type),
                AllowBonusPayment = new AllowBonusPaymentDto
                {
                    TargetType = (TargetType)int.Parse(data.AllowBonusPayment.Type),
                    BonusType = data.AllowBonusPayment.BonusType.Value,
                    AmountFrom = data.AllowBonusPayment.From,
                    AmountTo = data.AllowBonusPayment.To,
                    ProductSegmentId = data.AllowBonusPayment.Segment?.Value ?? Guid.Empty
                },
                ChargeBonus = new ChargeBonusDto
                {
                    AmountType = (AmountType)int.Parse(data.ChargeBonus.AmountType),
                    Amount = data.ChargeBonus.Amount,
                    Type = data.ChargeBonus.BonusType.Value,
                    Activation = new ChargeBonusValidityDto
                    {
                        ValidityType = (ValidityType)int.Parse(data.ChargeBonus.Activation.Type),
                        Date = data.ChargeBonus.Activation.Date,
                        PeriodType = (PeriodType)int.Parse(data.ChargeBonus.Activation.Period.Type),
                        Period = data.ChargeBonus.Activation.Period.Period,
                        DateType = (DateType)int.Parse(data.ChargeBonus.Activation.DateType)
                    },
                    Expiration = new ChargeBonusValidityDto
                    {
                        ValidityType = (ValidityType)int.Parse(data.ChargeBonus.Expiration.Type),
                        Date = data.ChargeBonus.Expiration.Date,
                        PeriodType = (PeriodType)int.Parse(data.ChargeBonus.Expiration.Period.Type),
                        Period = data.ChargeBonus.Expiration.Period.Period
                    },
                    ConstCharge = new ConstChargeDto
                    {
                        Type = (SetUsingType)int.Parse(data.ChargeBonus.ConstCharge.Type)
                    },
                    PercentCharge = new PercentChargeDto
                    {
                        Type = (TargetType)int.Parse(data.ChargeBonus.PercentCharge.Type),
                        ProductSegmentId = data.ChargeBonus.PercentCharge.Segment?.Value ?? Guid.Empty
                    }
                },
                Discount = new DiscountDto
                {
                    Amount = data.Discount.Amount,
                    AmountType = (AmountType)(data.Discount.AmountType != null ? int.Parse(data.Discount.AmountType) : (int)AmountType.Absolute),
                    Type = (TargetType)int.Parse(data.Discount.TargetType),
                    ProductQuantity = data.Discount.ProductQuantity,
                    ProductSegmentId = data.Discount.Segment?.Value ?? Guid.Empty,
                    DistributeGiftAmount = data.Discount.DistributeGiftAmount,
                    SetUsingType = (SetUsingType)(data.Discount.SetUsingType != null ? int.Parse(data.Discount.SetUsingType) : (int)SetUsingType.AndCombinationsAllowed)
                },
                FixedPrice = new FixedPriceDto
                {
                    Type = (FixedPriceType)(data.FixedPrice?.Type != null ? int.Parse(data.FixedPrice.Type) : 0),
                    Amount = data.FixedPrice?.Amount ?? 0,
                    ProductSegmentId = data.FixedPrice?.Segment?.Value ?? Guid.Empty,
                    PriceListId = data.FixedPrice?.PriceList?.Value ?? Guid.Empty
                },
                BenefitConditions = data.Conditions?.Select(c =>
                    new BenefitConditionDto
                    {
                        AmountFrom = c.AmountFrom,
                        AmountTo = c.AmountTo,
                        TargetType = (TargetType) int.Parse(c.TargetType),
                        Type = (ConditionType) int.Parse(c.ConditionType),
                        SegmentId = c.Segment?.Value ?? Guid.Empty
                    }).ToArray()
            };

            // FixedPrice may be absent entirely, which gives type 0, amount 0 and empty ids,
            // whereas absent Conditions leave BenefitConditions null rather than an empty array.
            return result;
        }
    }
}
