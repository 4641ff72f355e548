/*
 * Defines shops and shop segments, plus the link objects that attach them to a promotion. A
 * segment either covers all shops or holds a sorted array of shop ids. ContainsShop searches that
 * array by binary search, so it relies on each assignment to ShopIds sorting it.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain
{
    public class Shop : BaseEntity
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public Shop(Guid id, string code, string name)
        {
            Id = id;
            Code = code;
            Name = name;
        }

        protected Shop() { }
    }

    public class ShopInPromotion
    {
        public Shop Shop { get; protected set; }
        public Guid ShopId { get; protected set; }

        public ShopInPromotion(Shop shop)
        {
            Shop = shop;
            // The id is copied from the shop when the link is created.
            ShopId = shop.Id;
        }

        protected ShopInPromotion() { }
    }

    public class ShopSegment : BaseEntity
    {
        public string Name { get; protected set; }
        public Guid[] ShopIds { get; protected set; }
        public bool All { get; protected set; }

        public ShopSegment(Guid id, string name, bool isAllShops, Guid[] shopIds)
        {
            Id = id;
            Name = name;
            All = isAllShops;
            ShopIds = shopIds;
            // Sorting is required for ContainsShop's binary search; the constructor sorts without
            // a null check, so shopIds must be non-null here.
            Array.Sort(ShopIds);
        }

        public void Rename(string newName)
        {
            Name = newName;
        }

        public void UpdateShopIds(bool isAllShops, Guid[] shopIds)
        {
            All = isAllShops;
            ShopIds = shopIds;
            // Null is accepted here but leaves nothing to search, so it only suits a segment with
            // All set.
            if (ShopIds != null)
            {
                Array.Sort(ShopIds);
            }
        }

        public bool ContainsShop(Shop shop)
        {
            // All short-circuits the search; otherwise ShopIds must be non-null and sorted, and a
            // non-negative BinarySearch index means the id was found.
            return (All) || (Array.BinarySearch(ShopIds, shop.Id) >= 0);
        }

        protected ShopSegment() { }
    }

    public class ShopSegmentInPromotion
    {
        public ShopSegment ShopSegment { get; protected set; }
        public Guid ShopSegmentId { get; protected set; }

        public ShopSegmentInPromotion(ShopSegment segment)
        {
            ShopSegment = segment;
            ShopSegmentId = segment.Id;
        }

        protected ShopSegmentInPromotion() { }
    }
}
