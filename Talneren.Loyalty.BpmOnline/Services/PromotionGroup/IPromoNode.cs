/*
 * Two marker interfaces, both extending INode, that add no members.
 */
namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup
{
    public interface IPromoNode : INode
    {
    }

    public interface IGroupNode : INode
    {
    }
}
