/*
 * Declares persistence for promo codes: loading them in a batch by id, inserting and updating
 * them, and loading a pool's code strings, optionally narrowed by an achievement id. It also
 * covers marking a code used, by object or by id, and loading a pool.
 */
using Talneren.Loyalty.Achievements;
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.Promocodes
{
    public interface IPromocodeStorage
    {
        IList<Promocode> GetPromocodes(Guid[] promocodeIds);
        void UpdatePromocode(Promocode promocode);
        void InsertPromocode(Promocode promocode);

        IList<string> LoadPoolCodes(Guid poolId, Guid? achievementId = null);

        void SetPromocodeUsed(Promocode promocode);
        void SetPromocodeUsed(Guid id);

        PromocodePool GetPool(Guid poolId);
    }
}
