/*
 * Declares deleting groups by id, moving one node to a target node, and moving several nodes into
 * the group given by targetNodeId.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup
{
    public interface IPromotionGroupService
    {
        void Delete(IList<Guid> groupIds);
        void MoveToNode(Guid nodeId, Guid targetNodeId);
        void MoveToGroup(IList<Guid> nodeIds, Guid targetNodeId);
    }
}
