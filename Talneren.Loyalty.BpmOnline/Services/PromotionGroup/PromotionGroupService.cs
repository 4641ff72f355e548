/*
 * Reorders promotions and promotion groups, and moves them within a tree whose rows the injected
 * storage loads and saves. Deleting a group first appends its children to its parent. Dropping a
 * node onto a sibling shifts the nodes between them by one priority. Moving nodes to a group
 * appends them after its highest priority. The root group id is filtered out of deletes and group
 * moves.
 */
using Talneren.Loyalty.BpmOnline.Services.PromotionGroup.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup
{
	public class PromotionGroupService : IPromotionGroupService
	{
		private readonly IPromotionGroupStorage _promotionGroupStorage;

		public PromotionGroupService(IPromotionGroupStorage promotionGroupStorage)
		{
			_promotionGroupStorage = promotionGroupStorage;
		}

		public void Delete(IList<Guid> groupIds)
		{
			// ToList copies the list, so removing the root does not alter the caller's collection;
			// the root group is never deleted here.
			if (groupIds.Contains(Constants.PromotionGroups.Root))
			{
				groupIds = groupIds.ToList();
				groupIds.Remove(Constants.PromotionGroups.Root);
			}

			var groups = _promotionGroupStorage.LoadGroups(groupIds);
			foreach (var group in groups)
			{
				var childNodesIds = _promotionGroupStorage.GetChildNodeIds(group.Id);
				if (childNodesIds.Count > 0)
				{
					// Children go to the deleted group's own parent before the delete, so no child
					// is left pointing at a removed group.
					MoveToGroup(childNodesIds, _promotionGroupStorage.LoadNode(group.Id).ParentGroupId);
				}
				_promotionGroupStorage.Delete(group);
			}
		}

		public void MoveToNode(Guid nodeId, Guid targetNodeId)
		{
			var node = _promotionGroupStorage.LoadNode(nodeId);
			var targetNode = _promotionGroupStorage.LoadNode(targetNodeId);

			if (node == null || targetNode == null || node.ParentGroupId != targetNode.ParentGroupId)
			{
				return;
			}

			if (node.Priority < targetNode.Priority)
			{
				MoveNodeUp(node, targetNode);
			}
			else
			{
				MoveNodeDown(node, targetNode);
			}
		}

		private void MoveNodeUp(INode node, INode targetNode)
		{
			// Example: a node at 2 dropped onto a target at 5 turns siblings 3 and 4 into 2 and 3,
			// the node takes 5 and the target becomes 4. For adjacent nodes the range is empty.
			var changingIds = _promotionGroupStorage.GetChildNodeIdsByPriority(node.ParentGroupId, node.Priority + 1, targetNode.Priority - 1);
			var changingNodes = _promotionGroupStorage.LoadNodes(changingIds);

			node.Priority = targetNode.Priority;
			targetNode.Priority--;

			foreach (var changingNode in changingNodes)
			{
				changingNode.Priority--;
				_promotionGroupStorage.Save(changingNode);
			}

			_promotionGroupStorage.Save(node);
			_promotionGroupStorage.Save(targetNode);
		}

		private void MoveNodeDown(INode node, INode targetNode)
		{
			// Mirror case: a node at 5 dropped onto a target at 2 shifts siblings 3 and 4 to 4 and
			// 5, the node takes 2 and the target moves to 3.
			var changingIds = _promotionGroupStorage.GetChildNodeIdsByPriority(node.ParentGroupId, targetNode.Priority + 1, node.Priority - 1);
			var changingNodes = _promotionGroupStorage.LoadNodes(changingIds);

			node.Priority = targetNode.Priority;
			targetNode.Priority++;

			foreach (var changingNode in changingNodes)
			{
				changingNode.Priority++;
				_promotionGroupStorage.Save(changingNode);
			}

			_promotionGroupStorage.Save(node);
			_promotionGroupStorage.Save(targetNode);
		}

		public void MoveToGroup(IList<Guid> nodeIds, Guid targetGroupId)
		{
			if (nodeIds.Contains(Constants.PromotionGroups.Root))
			{
				nodeIds = nodeIds.ToList();
				nodeIds.Remove(Constants.PromotionGroups.Root);
			}

			var nodes = _promotionGroupStorage.LoadNodes(nodeIds);
			if (nodes.Count <= 0)
			{
				return;
			}

			// Sorting keeps the moved nodes in their relative order: with a target maximum of 7,
			// nodes at 4 and 9 become 8 and 9.
			nodes = nodes.OrderBy(node => node.Priority).ToList();

			var maxPriority = _promotionGroupStorage.GetMaxGroupPriority(targetGroupId);
			foreach (var node in nodes)
			{
				node.ParentGroupId = targetGroupId;
				node.Priority = ++maxPriority;

				_promotionGroupStorage.Save(node);
			}
		}
	}
}
