/*
 * Models promocodes, their pools, achievement levels and bonus balances, declares the storage and
 * reward interfaces, and holds AchievementProgressChecker, which uses them. For a contact, Run
 * loads the active achievements and fetches the contact's non-null balances for all of their bonus
 * types in one call. For each achievement it then picks the highest level whose Amount the summed
 * balance reaches. If the contact has no unused promocode for that achievement, the reward service
 * gives one from the level's pool. If the contact's promocode belongs to a lower level, it is
 * moved up. Otherwise nothing changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Achievements
{
    public class PromocodePool
    {
        public Guid Id { get; set; }
        public string CodePattern { get; set; }
        public bool IsLimitValidity { get; set; }
        public int MaxCodesAmount { get; set; }
        /// <summary>
        /// Days added to the start date to get FinishDate when IsLimitValidity is set, as
        /// PromocodeStorage.SetValidity does.
        /// </summary>
        public int ValidityOfPromocodes { get; set; }
    }

    public class Promocode
    {
        /// <summary>
        /// Null until stored; PromocodeStorage.InsertPromocode assigns a new Guid when it is
        /// missing.
        /// </summary>
        public Guid? Id { get; set; }
        public Guid ContactId { get; set; }
        /// <summary>
        /// Null for promocodes that are not tied to an achievement; such rows are inserted without
        /// an AchievementId value.
        /// </summary>
        public Guid? AchievementId { get; set; }
        public PromocodePool Pool { get; set; }
        public string Code { get; set; }
    }

    public class Level
    {
        public int Amount { get; set; }
        public PromocodePool Pool { get; set; }
    }

    public class Achievement
    {
        public Guid Id { get; set; }
        public Guid BonusTypeId { get; set; }
        public List<Level> Levels { get; set; }
    }

    public class BonusBalance
    {
        public Guid ContactId { get; set; }
        public Guid TypeId { get; set; }
        public double Amount { get; set; }
    }

    public interface IAchievementStorage
    {
        IList<Achievement> GetActiveAchievements();
        IList<Achievement> GetAchievementsByPromocodes(Guid[] promocodeIds);
    }

    public interface IBonusBalanceStorage
    {
        IList<BonusBalance> GetNotNullBalancesByTypesForContact(IList<Guid> bonusTypes, Guid contactId);
    }

    public interface IPromocodeStorage
    {
        /// <summary>The contact's unused promocodes of the achievement.</summary>
        IList<Promocode> GetContactPromocodes(Guid contactId, Guid achievementId);
    }

    public interface IRewardService
    {
        void GivePromocode(Promocode promocode);
        void UpPromocodeLevel(Promocode promocode, PromocodePool pool);
        void UsePromocodes(Guid[] promocodeIds, Guid purchaseId, DateTime date);
    }

    /// <summary>
    /// Gives a contact the promocode of the highest achievement level its bonus balance reaches,
    /// or moves the promocode it has up to that level.
    /// </summary>
    public class AchievementProgressChecker
    {
        private readonly IAchievementStorage _achievementStorage;
        private readonly IBonusBalanceStorage _bonusBalanceStorage;
        private readonly IPromocodeStorage _promocodeStorage;
        private readonly IRewardService _rewardService;

        public AchievementProgressChecker(IAchievementStorage achievementStorage, IBonusBalanceStorage bonusBalanceStorage,
            IPromocodeStorage promocodeStorage, IRewardService rewardService)
        {
            _achievementStorage = achievementStorage;
            _bonusBalanceStorage = bonusBalanceStorage;
            _promocodeStorage = promocodeStorage;
            _rewardService = rewardService;
        }

        public void Run(Guid contactId)
        {
            var achievements = _achievementStorage.GetActiveAchievements();
            // An empty list returns before the balance query, which would otherwise get an empty
            // type list.
            if (achievements.Count == 0) return;
            // Achievements that share a bonus type ask for it only once.
            var balances = _bonusBalanceStorage.GetNotNullBalancesByTypesForContact(
                achievements.Select(a => a.BonusTypeId).Distinct().ToList(), contactId);
            foreach (var achievement in achievements)
            {
                // All balances of the type are summed, so 30 and 20 give 50; with none the sum is
                // 0.
                var balance = balances.Where(b => b.TypeId == achievement.BonusTypeId).Sum(b => b.Amount);
                // Example: with levels at 10, 50 and 100, a balance of 60 gives the level at 50,
                // and a balance of 5 gives none, so the achievement is skipped.
                var level = achievement.Levels.Where(l => l.Amount <= balance).OrderBy(l => l.Amount).LastOrDefault();
                if (level == null) continue;
                // Only the first unused promocode is considered if several come back.
                var promocode = _promocodeStorage.GetContactPromocodes(contactId, achievement.Id).FirstOrDefault();
                if (promocode == null)
                {
                    // The new promocode is built without an Id or a Code.
                    _rewardService.GivePromocode(new Promocode { ContactId = contactId, AchievementId = achievement.Id, Pool = level.Pool });
                }
                else if (achievement.Levels.FirstOrDefault(l => l.Pool.Id == promocode.Pool.Id)?.Amount < level.Amount)
                {
                    // Reached when the level whose pool matches the promocode's pool has a smaller
                    // Amount; if no level uses that pool, the lifted comparison with null is false
                    // and nothing is done.
                    _rewardService.UpPromocodeLevel(promocode, level.Pool);
                }
            }
        }
    }
}
