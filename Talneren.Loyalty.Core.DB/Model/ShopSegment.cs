/*
 * A named set of shop Ids, with an All flag for every shop.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class ShopSegment : BaseEntity
    {
        public string Name { get; set; }
        public Guid[] ShopIds { get; set; }
        public bool All { get; set; }
        
        public ShopSegment(Guid id, string name, bool isAllShops, Guid[] shopIds)
        {
            Id = id;
            Name = name;
            All = isAllShops;
            ShopIds = shopIds;
            // Sorts the caller's array in place, since ShopIds holds the same reference. A null
            // shopIds throws.
            Array.Sort(ShopIds);
        }
        
        protected ShopSegment()
        {
        }
    }
}
