/*
 * Gives promocodes by generating a code from the pool's pattern that is not yet in the pool, then
 * storing it. Every entry point loads the pool's existing codes into a set. TrySetCode adds each
 * new code to that set, so codes given in one batch also stay distinct from each other. When
 * generation fails, a warning with the pool id is logged. The contact-list overload then returns
 * false at the first failure and keeps the promocodes already inserted; the single-promocode
 * methods just skip storing.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Talneren.Loyalty.Achievements;

namespace Talneren.Loyalty.BpmOnline.Services.Promocodes
{
    public class PromocodeService : IPromocodeService
    {
        private readonly IPromocodeStorage _storage;
        private readonly IGenerateCodeService _generateCodeService;
        private readonly ILog _logger;

        public PromocodeService(IPromocodeStorage storage, IGenerateCodeService generateCodeService)
        {
            _storage = storage;
            _generateCodeService = generateCodeService;
            _logger = LogManager.GetLogger("Loyalty");
        }

        public void Give(IList<Promocode> promocodes)
        {
            // Each promocode loads its pool's codes afresh, so this overload shares no set between
            // promocodes.
            foreach (var promocode in promocodes)
            {
                Give(promocode);
            }
        }

        public bool Give(IList<Guid> contactIds, PromocodePool pool)
        {
            var existingCodes = new HashSet<string>(_storage.LoadPoolCodes(pool.Id));
            foreach (var contactId in contactIds)
            {
                var promocode = new Promocode { ContactId = contactId, Pool = pool };
                if (!TrySetCode(promocode, existingCodes))
                {
                    return false;
                }
                _storage.InsertPromocode(promocode);
            }
            return true;
        }

        /// <summary>
        /// An id with no pool row gives a null pool, and Give then throws on pool.Id.
        /// </summary>
        public bool Give(IList<Guid> contactIds, Guid poolId) => Give(contactIds, _storage.GetPool(poolId));

        public void Give(Promocode promocode)
        {
            if (TrySetCode(promocode, new HashSet<string>(_storage.LoadPoolCodes(promocode.Pool.Id))))
            {
                _storage.InsertPromocode(promocode);
            }
        }

        /// <summary>
        /// The old code is still in the loaded set, so the replacement always differs from it.
        /// </summary>
        public void SetNewCodeForPromocode(Promocode promocode)
        {
            if (TrySetCode(promocode, new HashSet<string>(_storage.LoadPoolCodes(promocode.Pool.Id))))
            {
                _storage.UpdatePromocode(promocode);
            }
        }

        private bool TrySetCode(Promocode promocode, HashSet<string> existingCodes)
        {
            if (!_generateCodeService.TryGenerateUnique(promocode.Pool.CodePattern, existingCodes, out var code))
            {
                _logger.Warn($"Promocode generation failure\nPoolId: {promocode.Pool.Id}");
                return false;
            }
            existingCodes.Add(code);
            promocode.Code = code;
            return true;
        }
    }
}
