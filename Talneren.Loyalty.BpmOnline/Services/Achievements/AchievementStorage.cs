using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Talneren.Loyalty.Achievements;

namespace Talneren.Loyalty.BpmOnline.Services.Achievements
{
    /// <summary>
    /// Reads achievements together with their levels and promocode pools. Each joined row is one
    /// level, and rows are grouped back into achievements by Id.
    /// </summary>
    public class AchievementStorage : IAchievementStorage
    {
        private readonly UserConnection _userConnection;

        public AchievementStorage(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        public IList<Achievement> GetActiveAchievements()
        {
            var select = GetAchievementSelect();
            return GetAchievementsBySelect(select);
        }

        public IList<Achievement> GetAchievementsByPromocodes(Guid[] promocodeIds)
        {
            var select = GetAchievementSelectByPromocodes(promocodeIds);
            return GetAchievementsBySelect(select);
        }

        private Select GetAchievementSelect()
        {
            // Both date bounds are inclusive and compared with UTC now. Inner joins drop
            // achievements that have no level and levels that have no pool. Sorting by level
            // BonusAmount makes each Levels list ascending.
            var select = new Select(_userConnection)
              .From("SmrAchievement")
              .As("A")
              .Column("A", "Id")
              .Column("A", "BonusTypeId")
              .Column("L", "BonusAmount")
              .Column("L", "PromocodesPoolId")
              .Column("PP", "MaxCodesAmount")
              .Column("PP", "CodePattern")
              .Column("PP", "IsLimitValidity")
              .Column("PP", "ValidityOfPromocodes")
              .InnerJoin("SmrAchievementLevel").As("L").On("A", "Id").IsEqual("L", "AchievementId")
              .InnerJoin("SmrPromocodePool").As("PP").On("L", "PromocodesPoolId").IsEqual("PP", "Id")
              .Where("A", "StartDate").IsLessOrEqual(Column.Const(DateTime.UtcNow))
              .And("A", "FinishDate").IsGreaterOrEqual(Column.Const(DateTime.UtcNow))
              .OrderBy(Terrasoft.Common.OrderDirectionStrict.Ascending, "L", "BonusAmount") as Select;
            select.SpecifyNoLockHints();
            return select;
        }

        private Select GetAchievementSelectByPromocodes(Guid[] promocodeIds)
        {
            // Distinct folds rows that repeat when several of the given promocodes point at the
            // same achievement. There is no OrderBy, so the order of levels is not defined here.
            var select = new Select(_userConnection)
              .From("SmrAchievement")
              .As("A")
              .Distinct()
              .Column("A", "Id")
              .Column("A", "BonusTypeId")
              .Column("L", "BonusAmount")
              .Column("L", "PromocodesPoolId")
              .Column("PP", "MaxCodesAmount")
              .Column("PP", "CodePattern")
              .Column("PP", "IsLimitValidity")
              .Column("PP", "ValidityOfPromocodes")
              .InnerJoin("SmrAchievementLevel").As("L").On("A", "Id").IsEqual("L", "AchievementId")
              .InnerJoin("SmrPromocode").As("P").On("A", "Id").IsEqual("P", "AchievementId")
              .InnerJoin("SmrPromocodePool").As("PP").On("L", "PromocodesPoolId").IsEqual("PP", "Id")
              .Where("P", "Id").In(Column.Parameters(promocodeIds)) as Select;
            select.SpecifyNoLockHints();
            return select;
        }

        /// <summary>
        /// Reads by ordinal, so the column order in both selects must stay Id, BonusTypeId,
        /// BonusAmount, PromocodesPoolId, MaxCodesAmount, CodePattern, IsLimitValidity,
        /// ValidityOfPromocodes. A DB null in any of them makes the typed getter throw.
        /// </summary>
        private IList<Achievement> GetAchievementsBySelect(Select select)
        {
            var achievements = new Dictionary<Guid, Achievement>();

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var id = reader.GetGuid(0);

                        // The first row for an achievement creates it. Every row, including the
                        // first, adds one level.
                        if (!achievements.ContainsKey(id))
                        {
                            achievements[id] = new Achievement()
                            {
                                Id = id,
                                BonusTypeId = reader.GetGuid(1),
                                Levels = new List<Level>()
                            };
                        }

                        achievements[id].Levels.Add(
                            new Level()
                            {
                                Amount = reader.GetInt32(2),
                                Pool = new PromocodePool
                                {
                                    Id = reader.GetGuid(3),
                                    CodePattern = reader.GetString(5),
                                    IsLimitValidity = reader.GetBoolean(6),
                                    MaxCodesAmount = reader.GetInt32(4),
                                    ValidityOfPromocodes = reader.GetInt32(7)
                                }
                            }
                        );
                    }
                }
            }
            // The order of achievements is not tied to the query order. Only the levels inside
            // each achievement keep row order.
            return achievements.Values.ToList();
        }
    }
}
