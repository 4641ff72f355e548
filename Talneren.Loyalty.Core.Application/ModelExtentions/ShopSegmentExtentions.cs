/*
 * Renames shop segments, replaces their shop id arrays, and tests whether a shop belongs to a
 * segment.
 */
using System;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class ShopSegmentExtentions
    {
        public static void Rename(this ShopSegment shopSegment, string newName)
        {
            shopSegment.Name = newName;
        }
        public static void UpdateShopIds(this ShopSegment shopSegment, bool isAllShops, Guid[] shopIds)
        {
            shopSegment.All = isAllShops;
            shopSegment.ShopIds = shopIds;
        }
        public static bool ContainsShop(this ShopSegment shopSegment, Shop shop)
        {
            // Array.BinarySearch needs ShopIds sorted in ascending order, which the update handler
            // ensures by sorting before it stores them; All short-circuits the search.
            return shopSegment.All || Array.BinarySearch(shopSegment.ShopIds, shop.Id) >= 0;
        }
    }
}
