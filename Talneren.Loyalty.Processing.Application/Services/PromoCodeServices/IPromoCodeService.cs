/*
 * Builds promo-code-in-purchase records from code strings for a contact at a given date, returned
 * in a Result. asNoTracking defaults to false.
 */
using System;
using System.Collections.Generic;
using Talneren.Common;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Services.PromoCodeServices
{
    public interface IPromoCodeService
    {
        Result<IList<PromoCodeInPurchase>> CreatePromoCodes(string[] promoCodes, Contact contact, DateTime date, bool asNoTracking = false);
    }
}
