/*
 * Returns the ids of every SmrPromotion row whose StatusId equals Constants.PromoStatus.Launched.
 * It runs one plain SQL select on the caller's connection and returns a new list, which is empty
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public class ActivePromoStorage : IActivePromoStorage
    {
        private readonly UserConnection _userConnection;

        public ActivePromoStorage(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        public IList<Guid> GetActivePromoIds()
        {
            var actualPromoIds = new List<Guid>();

            Select promSelect = new Select(_userConnection)
                    .From("SmrPromotion").Column("Id")
                    .Where("StatusId").IsEqual(Column.Const(Constants.PromoStatus.Launched)) as Select;
			// No-lock hints let the read proceed without waiting on rows that concurrent writers
			// hold locked, so the result may include uncommitted changes.
			promSelect.SpecifyNoLockHints(true);

			using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = promSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        actualPromoIds.Add(reader.GetGuid(0));
                    }
                }
            }

            return actualPromoIds;
            }
    }
}
