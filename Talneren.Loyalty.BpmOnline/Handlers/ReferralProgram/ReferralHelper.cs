/*
 * Reads referral program data directly from the database for the referral handlers.
 * GetReferralProgram loads one SmrReferralProgram row into a ReferralProgramItem, and
 * GetRefProgPromotionDto loads every promotion row linked to a program from a table the caller
 * names. Both build a Select on the shared UserConnection, add no-lock hints and open a connection
 * through EnsureDBConnection. The executor and reader are disposed before the method returns.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.IntegrationEvents.ReferralProgram;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Handlers.ReferralProgram
{
    /// <summary>
    /// Holds the SmrReferralProgram columns that GetReferralProgram reads, with null dates stored
    /// as DateTime.MinValue.
    /// </summary>
    public class ReferralProgramItem
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public DateTime BeginDate { get; set; }
		public DateTime EndDate { get; set; }
		public Guid ReferralPoolPromoId { get; set; }
		public Guid StatusId { get; set; }
	}

	public class ReferralHelper
	{
		private readonly UserConnection _userConnection;
		
		public ReferralHelper(UserConnection userConnection)
		{
			_userConnection = userConnection;
		}

		/// <summary>
		/// Returns the program whose Id equals refProgId, or null when no row matches. Only the
		/// first row read is used.
		/// </summary>
		internal ReferralProgramItem GetReferralProgram(Guid refProgId)
		{
			ReferralProgramItem refProgItem = null;

			var selectQuery = (Select) new Select(_userConnection)
			.From("SmrReferralProgram")
			.Column("Id")
			.Column("Name")
			.Column("BeginDate")
			.Column("EndDate")
			.Column("ReferralPoolPromoId")
			.Column("StatusId")
			.Where("Id")
			.IsEqual(Column.Parameter(refProgId));
	
			HintsHelper.SpecifyNoLockHints(selectQuery, enabled: true);
			
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (var reader = selectQuery.ExecuteReader(dbExecutor))
				{
					// Ordinals are resolved once before reading, so each field access below goes
					// by index.
					int iId = reader.GetOrdinal("Id");
					int iName = reader.GetOrdinal("Name");
					int iBeginDate = reader.GetOrdinal("BeginDate");
					int iEndDate = reader.GetOrdinal("EndDate");
					int iReferralPoolPromoId = reader.GetOrdinal("ReferralPoolPromoId");
					int iStatusId = reader.GetOrdinal("StatusId");

					// A missing BeginDate or EndDate becomes DateTime.MinValue instead of failing.
					// The other columns are read without a null check.
					if (reader.Read())
					{
						refProgItem = new ReferralProgramItem
						{
							Id = reader.GetGuid(iId),
							Name = reader.GetString(iName),
							BeginDate = reader.IsDBNull(iBeginDate) ? DateTime.MinValue : reader.GetDateTime(iBeginDate),
							EndDate = reader.IsDBNull(iEndDate) ? DateTime.MinValue : reader.GetDateTime(iEndDate),
							ReferralPoolPromoId = reader.GetGuid(iReferralPoolPromoId),
							StatusId = reader.GetGuid(iStatusId)
						};
					}
				}
			}
			return refProgItem;
		}
		
		/// <summary>
		/// Returns all rows of tableName whose PromoId equals refProgId, or an empty list when none
		/// match. tableName goes into the From clause as given, and callers pass PromotionFrom or
		/// PromotionTo.
		/// </summary>
		internal List<ReferralProgramPromotionDto> GetRefProgPromotionDto(Guid refProgId, string tableName)
		{
			var prog = new List<ReferralProgramPromotionDto>();
			var selectQuery = (Select) new Select(_userConnection)
				.From(tableName)
				.Column("Id")
				.Column("PromoId")
                .Column("Data")
                .Where("PromoId")
				.IsEqual(Column.Parameter(refProgId));
	
			HintsHelper.SpecifyNoLockHints(selectQuery, enabled: true);
			
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (var reader = selectQuery.ExecuteReader(dbExecutor))
				{
					int iId = reader.GetOrdinal("Id");
					int iPromoId = reader.GetOrdinal("PromoId");
					int iData = reader.GetOrdinal("Data");

                    // Rows are added in the order the reader returns them, since the query has no
                    // ordering.
                    while (reader.Read())
						prog.Add(new ReferralProgramPromotionDto
						{
							Id = reader.GetGuid(iId),
							PromoId = reader.GetGuid(iPromoId),
							Data = reader.GetString(iData)
						});
				}
			}
			return prog;
		}
	}
}
