/*
 * Turns the promo code strings of a purchase into PromoCodeInPurchase objects for a given contact
 * and date. CreatePromoCodes loads the matching codes together with their pool and contact,
 * optionally untracked. GetAvailablePromoCode then checks each code through
 * CreatePromocodeInPurchase and keeps the ones that pass. If none passes, the result fails with
 * the last error seen, or with promocode_not_found when no stored code matched.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Loyalty.Processing.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.Services.PromoCodeServices
{
    public class PromoCodeService : IPromoCodeService
    {
        private readonly IStorage _storage;

        public PromoCodeService(IStorage storage)
        {
            _storage = storage;
        }

        public Result<IList<PromoCodeInPurchase>> CreatePromoCodes(
            string[] promoCodes, Contact contact, DateTime date, bool asNoTracking = false)
        {
            // A null or empty array is not an error; it yields a successful empty list.
            if (NoPromoCodes(promoCodes))
            {
                return new List<PromoCodeInPurchase>();
            }

            var query = GetPromoCodeQuery(promoCodes);
            if (asNoTracking)
            {
                query = query.AsNoTracking();
            }
            var allCodes = query.ToList();
            return GetAvailablePromoCode(allCodes, contact, date);
        }

        private IQueryable<Domain.PromoCode> GetPromoCodeQuery(string[] promoCodes)
        {
            // Pool and Contact are included because the checks in CreatePromocodeInPurchase read
            // both of them.
            return _storage.PromoCode
                .Include(c => c.Pool)
                .Include(c => c.Contact)
                .Where(c => promoCodes.Contains(c.Code));
        }

        private static bool NoPromoCodes(string[] promoCodes)
            => promoCodes == null || promoCodes.Length == 0;

        private static Result<IList<PromoCodeInPurchase>> GetAvailablePromoCode(
            IList<Domain.PromoCode> allCodes, Contact contact, DateTime date)
        {
            if (allCodes.Count > 0)
            {
                var promoCodes = new List<PromoCodeInPurchase>(2);
                string error = null;
                // Each failure overwrites the previous error, so only the reason of the last
                // failing code is kept, and it is used only when no code passes.
                foreach (var code in allCodes)
                {
                    var createResult = CreatePromocodeInPurchase(code, contact.Id, date);
                    if (createResult.Success)
                    {
                        promoCodes.Add(createResult.Data);
                    }
                    else
                    {
                        error = createResult.Error;
                    }
                }

                // A single valid code makes the whole call succeed; codes that failed their checks
                // are simply left out of the list.
                if (promoCodes.Count > 0)
                {
                    return promoCodes;
                }
                return Result.Fail<IList<PromoCodeInPurchase>>(error);
            }
            return Result.Fail<IList<PromoCodeInPurchase>>("promocode_not_found");
        }

        /// <summary>
        /// Checks run in this order: owner, validity window, then reuse. The first check that fails
        /// decides the error code.
        /// </summary>
        private static Result<PromoCodeInPurchase> CreatePromocodeInPurchase(
            Domain.PromoCode code, Guid contactId, DateTime date)
        {
            // A code with no contact may be used by anyone; a code bound to a contact is usable
            // only by that contact.
            if (code.Contact != null && code.Contact.Id != contactId)
            {
                return Result.Fail<PromoCodeInPurchase>("promocode_issued_for_another_contact");
            }
            // Dates are compared only when the pool limits validity. A null start or finish leaves
            // that side of the window open.
            if (code.Pool.IsLimitValidity)
            {
                if (code.StartDate != null && code.StartDate > date)
                {
                    return Result.Fail<PromoCodeInPurchase>("promocode_not_active_yet");
                }
                if (code.FinishDate != null && code.FinishDate < date)
                {
                    return Result.Fail<PromoCodeInPurchase>("promocode_expired");
                }
            }
            // Reuse is refused only when the pool forbids multiple uses and IsUsed is exactly
            // true.
            if (!code.Pool.CanUseManyTimes && code.IsUsed == true)
            {
                return Result.Fail<PromoCodeInPurchase>("promocode_already_used");
            }

            return new PromoCodeInPurchase(code);
        }
    }
}
