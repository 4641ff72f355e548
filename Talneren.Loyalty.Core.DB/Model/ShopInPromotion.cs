/*
 * Links a shop to a promotion by keeping both the shop and its Id; shop must be non-null.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class ShopInPromotion
    {
        public Shop Shop { get; protected set; }
        public Guid ShopId { get; protected set; }

        public ShopInPromotion(Shop shop)
        {
            Shop = shop;
            ShopId = shop.Id;
        }

        protected ShopInPromotion()
        {
        } 
    }
}
