/*
 * Declares giving out promo codes in several ways: ready Promocode objects singly or in a list, or
 * a pool's codes to a list of contacts chosen by pool object or pool id. The pool overloads return
 * a boolean outcome. It also declares replacing the code of an existing promocode.
 */
using Talneren.Loyalty.Achievements;
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.Promocodes
{
    public interface IPromocodeService
    {
        void Give(IList<Promocode> promocodes);
        bool Give(IList<Guid> contactIds, PromocodePool pool);
        bool Give(IList<Guid> contactIds, Guid poolId);
        void Give(Promocode promocode);

        void SetNewCodeForPromocode(Promocode promocode);
    }
}
