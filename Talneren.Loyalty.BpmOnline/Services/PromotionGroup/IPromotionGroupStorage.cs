/*
 * Declares storage for the promotion group tree. It loads general nodes, promos and groups either
 * singly or in batches, and saves and deletes nodes with a boolean outcome. It also queries a
 * parent group's child ids, optionally narrowed to a priority span, and reads the group's highest
 * priority. Finally, it builds a PromotionGroupDataDto from a data string.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup
{
    public interface IPromotionGroupStorage
    {
        INode LoadNode(Guid id);
        IList<INode> LoadNodes(IList<Guid> ids);
        IPromoNode LoadPromo(Guid id);
        IList<IPromoNode> LoadPromos(IList<Guid> ids);
        IGroupNode LoadGroup(Guid id);
        IList<IGroupNode> LoadGroups(IList<Guid> ids);
        bool Save(INode node);
        bool Delete(INode node);
        int GetMaxGroupPriority(Guid groupId);
        IList<Guid> GetChildNodeIds(Guid parentGroupId);
        IList<Guid> GetChildNodeIdsByPriority(Guid parentGroupId, int minPriority, int maxPriority);
        Dtos.PromotionGroupDataDto CreateGroupDataDto(string data);
    }
}
