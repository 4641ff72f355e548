/*
 * Reads and writes promocodes and pools in the SmrPromocode and SmrPromocodePool tables with
 * Terrasoft queries and entities, serving both promocode storage interfaces. Promocode queries
 * join each row to its pool and map columns by position; PromocodeSelect and ReadPromocodes must
 * stay in step, and ReadPool is shared with GetPool through an offset. Inserts and updates go
 * through the SmrPromocode entity and reset the validity window from the pool. Marking a promocode
 * used is a direct update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Talneren.Loyalty.Achievements;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.Promocodes
{
    /// <summary>Promocodes (SmrPromocode) and their pools (SmrPromocodePool).</summary>
    public class PromocodeStorage : IPromocodeStorage, Talneren.Loyalty.Achievements.IPromocodeStorage
    {
        private readonly UserConnection _userConnection;

        public PromocodeStorage(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        public IList<Promocode> GetPromocodes(Guid[] promocodeIds) =>
            ReadPromocodes((Select)PromocodeSelect().Where("P", "Id").In(Column.Parameters(promocodeIds)));

        /// <summary>
        /// Only unused promocodes match, and a row with a null AchievementId never equals the
        /// parameter.
        /// </summary>
        public IList<Promocode> GetContactPromocodes(Guid contactId, Guid achievementId) =>
            ReadPromocodes((Select)PromocodeSelect()
                .Where("P", "ContactId").IsEqual(Column.Parameter(contactId))
                .And("P", "AchievementId").IsEqual(Column.Parameter(achievementId))
                .And("P", "IsUsed").IsEqual(Column.Parameter(false)));

        public void UpdatePromocode(Promocode promocode)
        {
            var entity = _userConnection.EntitySchemaManager.GetInstanceByName("SmrPromocode").CreateEntity(_userConnection);
            // Returns silently when no row has the id; promocode.Id must be set, because Value
            // throws on null.
            if (!entity.FetchFromDB(promocode.Id.Value)) return;
            entity.SetColumnValue("Code", promocode.Code);
            entity.SetColumnValue("PoolId", promocode.Pool.Id);
            // The validity window restarts from now on every update, even when only the code
            // changes.
            SetValidity(entity, promocode.Pool);
            entity.Save(false);
        }

        public void InsertPromocode(Promocode promocode)
        {
            // A caller-supplied Id is kept; otherwise a new one is made and written back, so the
            // caller sees it after the call.
            promocode.Id = promocode.Id ?? Guid.NewGuid();
            var entity = _userConnection.EntitySchemaManager.GetInstanceByName("SmrPromocode").CreateEntity(_userConnection);
            entity.UseAdminRights = false;
            // Defaults are set first so that the explicit columns below overwrite them.
            entity.SetDefColumnValues();
            entity.SetColumnValue("Id", promocode.Id.Value);
            entity.SetColumnValue("Code", promocode.Code);
            entity.SetColumnValue("ContactId", promocode.ContactId);
            entity.SetColumnValue("PoolId", promocode.Pool.Id);
            // Written only when set, so a promocode without an achievement keeps the column's
            // default.
            if (promocode.AchievementId.HasValue)
            {
                entity.SetColumnValue("AchievementId", promocode.AchievementId.Value);
            }
            SetValidity(entity, promocode.Pool);
            entity.Save(false);
        }

        /// <summary>
        /// Returns every code in the pool, used or not, optionally narrowed to one achievement;
        /// PromocodeService uses these codes to keep new ones unique.
        /// </summary>
        public IList<string> LoadPoolCodes(Guid poolId, Guid? achievementId = null)
        {
            var select = (Select)new Select(_userConnection).Column("Code").From("SmrPromocode")
                .Where("PoolId").IsEqual(Column.Parameter(poolId));
            if (achievementId.HasValue)
            {
                select.And("AchievementId").IsEqual(Column.Parameter(achievementId.Value));
            }
            var codes = new List<string>();
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = select.ExecuteReader(dbExecutor))
            {
                while (reader.Read())
                {
                    codes.Add(reader.GetString(0));
                }
            }
            return codes;
        }

        /// <summary>
        /// Requires Id to be set.
        /// </summary>
        public void SetPromocodeUsed(Promocode promocode) => SetPromocodeUsed(promocode.Id.Value);

        public void SetPromocodeUsed(Guid id)
        {
            // Changes no row, and raises no error, when no row has the id.
            new Update(_userConnection, "SmrPromocode").Set("IsUsed", Column.Parameter(true))
                .Where("Id").IsEqual(Column.Parameter(id)).Execute();
        }

        public PromocodePool GetPool(Guid poolId)
        {
            var select = (Select)new Select(_userConnection)
                .Column("Id").Column("CodePattern").Column("IsLimitValidity").Column("MaxCodesAmount").Column("ValidityOfPromocodes")
                .From("SmrPromocodePool").Where("Id").IsEqual(Column.Parameter(poolId));
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = select.ExecuteReader(dbExecutor))
            {
                // Null when no pool has the id; only the first row is read.
                return reader.Read() ? ReadPool(reader, 0) : null;
            }
        }

        private static void SetValidity(Terrasoft.Core.Entities.Entity entity, PromocodePool pool)
        {
            // Local time, not UTC.
            var startDate = DateTime.Now;
            entity.SetColumnValue("StartDate", startDate);
            // The object cast lets the conditional mix a DateTime with null. Example: with
            // IsLimitValidity set and ValidityOfPromocodes 30, FinishDate is 30 days after now;
            // without the flag it is null.
            entity.SetColumnValue("FinishDate", pool.IsLimitValidity ? (object)startDate.AddDays(pool.ValidityOfPromocodes) : null);
        }

        /// <summary>
        /// Columns 0–3 belong to the promocode and 4–8 to the pool; the inner join drops promocodes
        /// whose pool row is missing.
        /// </summary>
        private Select PromocodeSelect() =>
            new Select(_userConnection)
                .Column("P", "Id").Column("P", "ContactId").Column("P", "AchievementId").Column("P", "Code")
                .Column("PP", "Id").Column("PP", "CodePattern").Column("PP", "IsLimitValidity")
                .Column("PP", "MaxCodesAmount").Column("PP", "ValidityOfPromocodes")
                .From("SmrPromocode").As("P")
                .InnerJoin("SmrPromocodePool").As("PP").On("PP", "Id").IsEqual("P", "PoolId");

        private IList<Promocode> ReadPromocodes(Select select)
        {
            var result = new List<Promocode>();
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = select.ExecuteReader(dbExecutor))
            {
                while (reader.Read())
                {
                    // A null ContactId becomes Guid.Empty and a null Code stays null; the pool's
                    // columns start at offset 4.
                    result.Add(new Promocode
                    {
                        Id = reader.GetGuid(0),
                        ContactId = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1),
                        AchievementId = reader.IsDBNull(2) ? (Guid?)null : reader.GetGuid(2),
                        Code = reader.IsDBNull(3) ? null : reader.GetString(3),
                        Pool = ReadPool(reader, 4)
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the five pool columns from offset onward, without DBNull checks.
        /// </summary>
        private static PromocodePool ReadPool(IDataReader reader, int offset) =>
            new PromocodePool
            {
                Id = reader.GetGuid(offset),
                CodePattern = reader.GetString(offset + 1),
                IsLimitValidity = reader.GetBoolean(offset + 2),
                MaxCodesAmount = reader.GetInt32(offset + 3),
                ValidityOfPromocodes = reader.GetInt32(offset + 4)
            };
    }
}
