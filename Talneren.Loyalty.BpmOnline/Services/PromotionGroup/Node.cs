/*
 * Models the items of the promotion tree. Each node carries a fixed Id, a changeable parent group
 * Id and a priority that orders it among its siblings, while the two subclasses only mark it as a
 * promotion or a group.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup
{
	public abstract class Node : INode
	{
		public Guid Id { get; }
		public Guid ParentGroupId { get; set; }
		public int Priority { get; set; }

		protected Node(Guid id, Guid parentGroupId, int priority)
		{
			Id = id;
			ParentGroupId = parentGroupId;
			Priority = priority;
		}
	}

	public class PromoNode : Node, IPromoNode
	{
		public PromoNode(Guid id, Guid parentGroupId, int priority) : base(id, parentGroupId, priority)
		{
		}
	}

	public class GroupNode : Node, IGroupNode
	{
		public GroupNode(Guid id, Guid parentGroupId, int priority) : base(id, parentGroupId, priority)
		{
		}
	}
}
