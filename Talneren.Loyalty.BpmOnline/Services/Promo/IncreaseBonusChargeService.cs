/*
 * Creates a copy of an existing promotion over new dates and attaches re-scaled charge-bonus
 * benefits, taken from the original, to that copy. IncreaseBonusCharge parses the request dates
 * and has the copy service clone the promo. It then reads the original's benefits in their stored
 * JSON shape, rewrites the amount and validity settings on each charge-bonus benefit, and inserts
 * each one as a new benefit row for the clone. HasBonusCharge checks whether a promo carries any
 * charge-bonus benefit, using the converted benefit form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public class IncreaseBonusChargeService: IIncreaseBonusChargeService
    {
        private readonly IPromoBenefitStorage _promoBenefitStorage;
        private readonly UserConnection _userConnection;
        private readonly PromoCopyService _promoCopyService;
        /// <summary>
        /// Camel-case property names are used for the benefit JSON that AddBenefit stores in the
        /// Data column.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public IncreaseBonusChargeService(IPromoBenefitStorage promoBenefitStorage, UserConnection userConnection, PromoCopyService promoCopyService)
        {
            _promoBenefitStorage = promoBenefitStorage;
            _userConnection = userConnection;
            _promoCopyService = promoCopyService;
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
        }

        public bool HasBonusCharge(Guid promoId)
        {
            var benefits = _promoBenefitStorage.GetBenefits(new List<Guid> { promoId });
            // Rows whose JSON fails to convert are dropped inside the storage, so such a benefit
            // does not count here.
            return benefits.Any(x => x.Type == BenefitType.ChargeBonus);
        }

        public Guid IncreaseBonusCharge(IncreaseBonusChargeRequest request)
        {
            // Dates are parsed with the en-US culture whatever the server culture is, so numeric
            // dates are read month first; a string that does not parse throws before anything is
            // cloned.
            var startDate = DateTime.Parse(request.StartDate, CultureInfo.CreateSpecificCulture("en-US"));
            var finishDate = DateTime.Parse(request.FinishDate, CultureInfo.CreateSpecificCulture("en-US"));
            var originalPromoId = request.PromoId;

            // The clone is created before any benefit is read, so a failure in the loop below
            // leaves the clone in place with only the benefits inserted so far.
            var clonedPromoId = ClonePromo(originalPromoId, request.Name, startDate, finishDate);

            // Benefits come back in their stored DTO shape, with codes as strings, so they can be
            // edited and serialized straight back; for the same reason Type is compared to the
            // enum's integer rendered as text.
            var benefits = _promoBenefitStorage.GetBenefitsLikeDB(new List<Guid> { originalPromoId });
            var chargeBonusBenefits = benefits.Where(x => x.Type == ((int)BenefitType.ChargeBonus).ToString()).ToList();

            // Each charge-bonus amount is scaled by Times - 1: with Times 3, an amount of 100 is
            // stored as 200, and Times 1 yields 0.
            var amountMultiplier = request.Times - 1;
            foreach (var benefit in chargeBonusBenefits)
            {
                benefit.ChargeBonus.Amount *= amountMultiplier;
                benefit.ChargeBonus.Activation.Period.Type = request.ActivationPeriodType;
                benefit.ChargeBonus.Activation.Period.Period = request.ActivationPeriodValue;
                benefit.ChargeBonus.Activation.Type = request.ActivationType;
                // The activation and expiration dates are copied only when supplied, so a null
                // keeps the original benefit's date, while the type and period fields are always
                // overwritten.
                if (request.ActivationDate != null)
                {
                    benefit.ChargeBonus.Activation.Date = request.ActivationDate.Value;
                }

                benefit.ChargeBonus.Activation.DateType = request.ActivationDateType;
                if (request.ExpirationDate != null)
                {
                    benefit.ChargeBonus.Expiration.Date = request.ExpirationDate.Value;
                }

                benefit.ChargeBonus.Expiration.Type = request.ExpirationType;
                benefit.ChargeBonus.Expiration.Period.Period = request.ExpirationPeriodValue;
                benefit.ChargeBonus.Expiration.Period.Type = request.ExpirationPeriodType;

                // Each benefit is inserted as a new row tied to the clone; the original promo's
                // rows are only read, never updated.
                AddBenefit(benefit, clonedPromoId);
            }

            return clonedPromoId;
        }

        /// <summary>
        /// Writes one benefit row, passing the serialized JSON for Data as a query parameter.
        /// </summary>
        private void AddBenefit(BenefitDto benefit, Guid promoId)
        {
            new Insert(_userConnection)
                .Into("SmrPurchaseBenefit")
                .Set("Data", Column.Parameter(JsonConvert.SerializeObject(benefit, _jsonSerializerSettings)))
                .Set("PromoId", Column.Parameter(promoId))
                .Execute();
        }

        private Guid ClonePromo(Guid parentId, string name, DateTime startDate, DateTime finishDate)
        {
            return _promoCopyService.Copy(parentId, name, startDate, finishDate, false);
        }
    }
}
