/*
 * Keeps amount bounds per purchase and promotion in memory: the outer concurrent dictionary is
 * keyed by purchase id, each inner plain dictionary by promotion id. Items are added one at a
 * time, read back per purchase or per promotion, and dropped for a whole purchase with RemoveItem.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class ReCheckerItem
    {
        public double? AmountFrom { get; set; }
        public double? AmountTo { get; set; }
    }
    
    public class CalculateReCheckerStore
    {
        private ConcurrentDictionary<Guid, Dictionary<Guid, ReCheckerItem>> _reCheckerItems;

        public CalculateReCheckerStore()
        {
            _reCheckerItems = new ConcurrentDictionary<Guid, Dictionary<Guid, ReCheckerItem>>();
        }

        public void AddItem(Guid purchaseId, Guid promotionId, ReCheckerItem item)
        {
            // A purchase already present gets the item added to its inner dictionary;
            // Dictionary.Add throws ArgumentException if that promotion id is already there.
            if (_reCheckerItems.TryGetValue(purchaseId, out var results))
            {
                results.Add(promotionId, item);
                return;
            }
            
            // First item for this purchase: a new inner dictionary holding only this item.
            _reCheckerItems.TryAdd(purchaseId, new Dictionary<Guid, ReCheckerItem>(){{promotionId, item}});
        }

        public void RemoveItem(Guid purchaseId)
        {
            _reCheckerItems.TryRemove(purchaseId, out var dictionary);
        }

        /// <summary>
        /// Returns null when the purchase has no items.
        /// </summary>
        public Dictionary<Guid, ReCheckerItem> GetItemByPurchase(Guid purchaseId)
        {
            _reCheckerItems.TryGetValue(purchaseId, out var dictionary);
            return dictionary;
        }


        public bool IsSpecificPromoExistsInPurchase(Guid purchaseId, Guid promotionId, out ReCheckerItem reCheckerItem )
        {
            _reCheckerItems.TryGetValue(purchaseId, out var dictionary);
            // An unknown purchase gives false, and the out item is null whenever false is
            // returned.
            var isExist = dictionary != null && dictionary.Any(i => i.Key == promotionId);
            reCheckerItem = null;
            if (isExist)
            {
                reCheckerItem = dictionary.GetValueOrDefault(promotionId);
            }

            return isExist;
        }
    }
}
