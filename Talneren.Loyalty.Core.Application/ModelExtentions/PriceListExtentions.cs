/*
 * Renames a price list by overwriting its Name in place; no storage call is made.
 */
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class PriceListExtentions
    {
        public static void Rename(this PriceList priceList, string newName)
        {
            priceList.Name = newName;
        }
    }
}
