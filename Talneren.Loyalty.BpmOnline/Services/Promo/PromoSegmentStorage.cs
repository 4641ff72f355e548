/*
 * Reads the distinct non-null GroupId values linked to a set of promos. The caller names the link
 * table, so the same method serves contact, shop or any other segment-in-promo schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public class PromoSegmentStorage : IPromoSegmentStorage
    {
        private readonly UserConnection _userConnection;

        public PromoSegmentStorage(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        /// <summary>
        /// schemaName goes straight into FROM, so that table must have PromoId and GroupId columns;
        /// the ids are returned in the order of their first appearance.
        /// </summary>
        public Guid[] GetSegmentIdsInPromos(string schemaName, IList<Guid> promoIds)
        {
            var result = new List<Guid>();

            // An empty promoIds list skips the database and returns an empty array.
            if (promoIds.Count > 0)
            {
                var querySegmentIds = new Select(_userConnection)
                    .From(schemaName)
                    .Column("GroupId")
                    .Where("PromoId").In(Column.Parameters(promoIds))
                    .And("GroupId").Not().IsNull();

                // Reads without lock hints, so rows from uncommitted changes may be seen.
                querySegmentIds.SpecifyNoLockHints();

                using (var dbExecutor = _userConnection.EnsureDBConnection())
                using (var reader = querySegmentIds.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var segmentId = reader.GetGuid(0);

                        // Two promos that share a segment return its id once; List.Contains makes
                        // each check linear in the ids already found.
                        if (!result.Contains(segmentId))
                        {
                            result.Add(segmentId);
                        }
                    }
                }
            }

            return result.ToArray();
        }
    }
}
