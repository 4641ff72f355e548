/*
 * Passes promocodes to the promocode service, moves a promocode to another pool, and records the
 * use of promocodes in a purchase. When promocodes are used, it loads them and the achievements
 * linked to them. For each promocode whose achievement has a level in that promocode's pool, it
 * writes a bonus expense for that level's amount against the purchase. After that, every requested
 * id is marked used.
 */
using Talneren.Loyalty.Achievements;
using Talneren.Loyalty.BpmOnline.Services.Promocodes;
using IPromocodeStorage = Talneren.Loyalty.BpmOnline.Services.Promocodes.IPromocodeStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;

namespace Talneren.Loyalty.BpmOnline.Services.Achievements
{
    public class RewardService : IRewardService
    {
        private readonly IAchievementStorage _achievementStorage;
        private readonly IPromocodeStorage _promocodeStorage;
        private readonly IPromocodeService _promocodeService;
        private readonly BonusMovementStorage _bonusMovementStorage;

        private readonly ILog _logger;

        public RewardService(IAchievementStorage achievementStorage,
            IPromocodeStorage promocodeStorage,
            IPromocodeService promocodeService,
            BonusMovementStorage bonusMovementStorage
            )
        {
            _achievementStorage = achievementStorage;
            _promocodeStorage = promocodeStorage;
            _promocodeService = promocodeService;
            _bonusMovementStorage = bonusMovementStorage;

            _logger = LogManager.GetLogger("Loyalty");
        }

        public void GivePromocode(Promocode promocode)
        {
            _promocodeService.Give(promocode);
        }

        /// <summary>
        /// The dictionary keys are not read. Each contact's whole list goes to the service in a
        /// single Give call, so an empty dictionary makes no calls.
        /// </summary>
        public void GivePromocodes(IDictionary<Guid, IList<Promocode>> promocodes)
        {
            foreach (var promocodesByContact in promocodes)
            {
                _promocodeService.Give(promocodesByContact.Value);
            }
        }

        public void UpPromocodeLevel(Promocode promocode, PromocodePool pool)
        {
            // The pool is set on the object before the call, so SetNewCodeForPromocode receives
            // the promocode already in its new pool.
            promocode.Pool = pool;
            _promocodeService.SetNewCodeForPromocode(promocode);
        }

        public void UsePromocodes(Guid[] promocodeIds, Guid purchaseId, DateTime date)
        {
            var promocodes = _promocodeStorage.GetPromocodes(promocodeIds);

            // Achievements are looked up only when at least one promocode was found. A promocode
            // with no matching achievement, or with no level in its pool, adds no expense.
            if (promocodes.Count > 0)
            {
                var usedAchievements = _achievementStorage.GetAchievementsByPromocodes(promocodeIds);

                foreach (var promocode in promocodes)
                {
                    var usedAchievement = usedAchievements.FirstOrDefault(a => a.Id == promocode.AchievementId);

                    if (usedAchievement != null)
                    {
                        // Example: a promocode with achievement A and pool P, where A has levels
                        // in pools P (amount 100) and Q (amount 200). This records an expense of
                        // 100.
                        var usedLevel = usedAchievement.Levels.FirstOrDefault(l => l.Pool.Id == promocode.Pool.Id);

                        if (usedLevel != null)
                        {
                            // The expense is charged to the promocode's contact, uses the
                            // achievement's bonus type, and is tagged with the purchase bonus
                            // source and the given purchase id and date.
                            _bonusMovementStorage.InsertBonusExpense(
                                new AddedExpenseDto()
                                {
                                    ContactId = promocode.ContactId,
                                    Amount = usedLevel.Amount,
                                    Date = date,
                                    PurchaseId = purchaseId,
                                    SourceId = Constants.BonusSource.Purchase,
                                    TypeId = usedAchievement.BonusTypeId
                                });
                        }
                    }
                }
            }

            // This runs for every requested id, including ids the storage returned nothing for,
            // and only after all expenses have been inserted.
            foreach (var id in promocodeIds)
            {
                _promocodeStorage.SetPromocodeUsed(id);
            }
        }
    }
}
