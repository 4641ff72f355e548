/*
 * Reads and writes promotion-tree nodes through the platform's Select queries and entity API.
 * Groups live in SmrPromotionGroup and promotions in SmrPromotion, and both tables are keyed by Id
 * and carry GroupId as the parent plus a Priority. Mixed lookups union the two tables, so one call
 * can return groups and promotions together. Saves and deletes go through EntitySchemaQuery with
 * UseAdminRights off and return false when the row is not found. JSON group settings are also
 * converted here into the typed DTO.
 */
using Newtonsoft.Json;
using Talneren.Loyalty.BpmOnline.Services.PromotionGroup.Dtos;
using Talneren.Loyalty.IntegrationEvents.PromoGroup;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup
{
	public class PromotionGroupStorage : IPromotionGroupStorage
	{
		private readonly UserConnection _userConnection;

		public PromotionGroupStorage(UserConnection userConnection)
		{
			_userConnection = userConnection;
		}

		public INode LoadNode(Guid id)
		{
			// Returns null when the id matches no row in either table.
			return LoadNodes(new[] { id }).FirstOrDefault();
		}

		public IList<INode> LoadNodes(IList<Guid> nodeIds)
		{
			var result = new List<INode>(nodeIds.Count);
			// An empty id list returns at once, so no query with an empty IN list is built.
			if (nodeIds.Count <= 0)
			{
				return result;
			}

			// Each branch adds a constant IsGroup column, 1 for groups and 0 for promotions, and
			// the reader uses it to pick the node class.
			var groupSelect = new Select(_userConnection)
				.From("SmrPromotionGroup")
				.Column("Id")
				.Column("GroupId")
				.Column("Priority")
				.Column(Column.Const(1)).As("IsGroup")
				.Where("Id").In(Column.Parameters(nodeIds)) as Select;
			var promoSelect = new Select(_userConnection)
				.From("SmrPromotion")
				.Column("Id")
				.Column("GroupId")
				.Column("Priority")
				.Column(Column.Const(0)).As("IsGroup")
				.Where("Id").In(Column.Parameters(nodeIds)) as Select;
			Select select = groupSelect.Union(promoSelect) as Select;
			HintsHelper.SpecifyNoLockHints(select, true);
			using (var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (IDataReader reader = select.ExecuteReader(dbExecutor))
				{
					while (reader.Read())
					{
						// Columns are read by position, matching the order Id, GroupId, Priority,
						// IsGroup in both branches of the union.
						var id = reader.GetGuid(0);
						var parentGroupId = reader.GetGuid(1);
						var priority = reader.GetInt32(2);
						INode node = reader.GetInt32(3) == 1
							? (INode)new GroupNode(id, parentGroupId, priority)
							: new PromoNode(id, parentGroupId, priority);
						result.Add(node);
					}
				}
			}
			return result;
		}

		public IPromoNode LoadPromo(Guid id)
		{
			return LoadPromos(new[] { id }).FirstOrDefault();
		}

		public IList<IPromoNode> LoadPromos(IList<Guid> nodeIds)
		{
			var result = new List<IPromoNode>(nodeIds.Count);
			if (nodeIds.Count <= 0)
			{
				return result;
			}

			// Same shape as LoadNodes but limited to promotions, so group ids simply find no row.
			var select = new Select(_userConnection).From("SmrPromotion")
					.Column("Id")
					.Column("GroupId")
					.Column("Priority")
					.Where("Id").In(Column.Parameters(nodeIds)) as Select;
			HintsHelper.SpecifyNoLockHints(select, true);
			using (var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (IDataReader reader = select.ExecuteReader(dbExecutor))
				{
					while (reader.Read())
					{
						var id = reader.GetGuid(0);
						var parentGroupId = reader.GetGuid(1);
						var priority = reader.GetInt32(2);
						result.Add(new PromoNode(id, parentGroupId, priority));
					}
				}
			}
			return result;
		}

		public IGroupNode LoadGroup(Guid id)
		{
			return LoadGroups(new[] { id }).FirstOrDefault();
		}

		public IList<IGroupNode> LoadGroups(IList<Guid> nodeIds)
		{
			var result = new List<IGroupNode>(nodeIds.Count);
			if (nodeIds.Count <= 0)
			{
				return result;
			}

			// Group-only counterpart, so promotion ids yield no rows.
			var select = new Select(_userConnection).From("SmrPromotionGroup")
					.Column("Id")
					.Column("GroupId")
					.Column("Priority")
					.Where("Id").In(Column.Parameters(nodeIds)) as Select;
			HintsHelper.SpecifyNoLockHints(select, true);
			using (var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (IDataReader reader = select.ExecuteReader(dbExecutor))
				{
					while (reader.Read())
					{
						var id = reader.GetGuid(0);
						var parentGroupId = reader.GetGuid(1);
						var priority = reader.GetInt32(2);
						result.Add(new GroupNode(id, parentGroupId, priority));
					}
				}
			}
			return result;
		}

		public bool Save(INode node)
		{
			// Any node that is not an IGroupNode is written to the promotion table.
			var schemaName = node is IGroupNode ? "SmrPromotionGroup" : "SmrPromotion";
			var query = new EntitySchemaQuery(_userConnection.EntitySchemaManager, schemaName)
			{ UseAdminRights = false };
			query.AddAllSchemaColumns(false);
			// The entity is fetched first; if no row with this Id exists in the chosen table,
			// nothing is written.
			var entity = query.GetEntity(_userConnection, node.Id);
			if (entity is null)
			{
				return false;
			}

			// Only the parent and priority are taken from the node.
			entity.SetColumnValue("GroupId", node.ParentGroupId);
			entity.SetColumnValue("Priority", node.Priority);

			return entity.Save(true, true);
		}

		public bool Delete(INode node)
		{
			var schemaName = node is IGroupNode ? "SmrPromotionGroup" : "SmrPromotion";
			var query = new EntitySchemaQuery(_userConnection.EntitySchemaManager, schemaName)
			{ UseAdminRights = false };
			query.AddAllSchemaColumns(false);
			var entity = query.GetEntity(_userConnection, node.Id);
			if (entity is null)
			{
				return false;
			}

			return entity.Delete();
		}

		/// <summary>
		/// Takes MAX over the priorities of the direct children in both tables, so groups and
		/// promotions share one priority sequence. For example, a group at 3 and promotions at 1
		/// and 5 give 5.
		/// </summary>
		public int GetMaxGroupPriority(Guid groupId)
		{
			var groupSelect = new Select(_userConnection).From("SmrPromotionGroup")
				.Column("Priority").Where("GroupId").IsEqual(Column.Parameter(groupId)) as Select;
			var promoSelect = new Select(_userConnection).From("SmrPromotion")
				.Column("Priority").Where("GroupId").IsEqual(Column.Parameter(groupId)) as Select;
			var select = new Select(_userConnection).From(groupSelect.Union(promoSelect) as Select).As("T")
				.Column(Func.Max("Priority")) as Select;
			HintsHelper.SpecifyNoLockHints(select, true);
			return select.ExecuteScalar<int>();
		}

		/// <summary>
		/// Returns only the ids of direct children from both tables, not deeper descendants.
		/// </summary>
		public IList<Guid> GetChildNodeIds(Guid parentGroupId)
		{
			var result = new List<Guid>(10);
			var groupSelect = new Select(_userConnection).From("SmrPromotionGroup")
					.Column("Id")
					.Where("GroupId").IsEqual(Column.Parameter(parentGroupId)) as Select;
			var promoSelect = new Select(_userConnection).From("SmrPromotion")
					.Column("Id")
					.Where("GroupId").IsEqual(Column.Parameter(parentGroupId)) as Select;
			var select = groupSelect.Union(promoSelect) as Select;
			HintsHelper.SpecifyNoLockHints(select, true);
			using (var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (IDataReader reader = select.ExecuteReader(dbExecutor))
				{
					while (reader.Read())
					{
						result.Add(reader.GetGuid(0));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Both bounds are inclusive, as in SQL BETWEEN. When min exceeds max, as it does for
		/// adjacent siblings, no rows match.
		/// </summary>
		public IList<Guid> GetChildNodeIdsByPriority(Guid parentGroupId, int minPriority, int maxPriority)
		{
			var result = new List<Guid>(10);
			var groupSelect = new Select(_userConnection).From("SmrPromotionGroup")
					.Column("Id")
					.Where("GroupId")
					.IsEqual(Column.Parameter(parentGroupId))
					.And("Priority")
					.IsBetween(Column.Parameter(minPriority)).And(Column.Parameter(maxPriority)) as Select;
			var promoSelect = new Select(_userConnection).From("SmrPromotion")
								.Column("Id")
								.Where("GroupId")
								.IsEqual(Column.Parameter(parentGroupId))
								.And("Priority")
								.IsBetween(Column.Parameter(minPriority)).And(Column.Parameter(maxPriority)) as Select;
			var select = groupSelect.Union(promoSelect) as Select;
			HintsHelper.SpecifyNoLockHints(select, true);
			using (var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using (IDataReader reader = select.ExecuteReader(dbExecutor))
				{
					while (reader.Read())
					{
						result.Add(reader.GetGuid(0));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Deserializes the JSON with Newtonsoft.Json and converts it; int.Parse throws if a rule
		/// field is missing or is not an integer.
		/// </summary>
		public PromotionGroupDataDto CreateGroupDataDto(string data)
		{
			var groupData = JsonConvert.DeserializeObject<GroupDataDto>(data);
			return ConvertDataDto(groupData);
		}

		private PromotionGroupDataDto ConvertDataDto(GroupDataDto data)
		{
			// Each rule string is parsed as an integer and cast to its enum, so "2" becomes the
			// member with value 2. The flag and the amount are copied unchanged.
			return new PromotionGroupDataDto()
			{
				BonusRule = (BonusRule)int.Parse(data.BonusRule),
				DiscountRule = (DiscountRule)int.Parse(data.DiscountRule),
				DiscountRuleExcludedType = (ExcludeRuleType)int.Parse(data.DiscountRuleExcludeType),
				UseMaxDiscount = data.UseMaxDiscount,
				MaxDiscountAmount = data.MaxDiscountAmount
			};
		}
	}
}
