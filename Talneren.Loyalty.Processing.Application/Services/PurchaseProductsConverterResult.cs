/*
 * Returns two lists together: PurchaseProduct lines and Product entities. Both are null until they
 * are assigned.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public class PurchaseProductsConverterResult
    {
        public List<PurchaseProduct> PurchaseProducts { get; set; }
        public List<Product> NewProducts { get; set; }
    }
}
