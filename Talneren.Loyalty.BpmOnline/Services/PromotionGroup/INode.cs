/*
 * Declares a tree node with a fixed Guid id, plus a parent group and an integer priority that can
 * both be set.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup
{
    public interface INode
    {
        Guid Id { get; }
        Guid ParentGroupId { get; set; }
        int Priority { get; set; }
    }
}
