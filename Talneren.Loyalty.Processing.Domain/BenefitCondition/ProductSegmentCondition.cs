using System;
using System.Linq;

namespace Talneren.Loyalty.Processing.Domain.BenefitCondition
{
    /// <summary>
    /// На сегмент товаров
    /// </summary>
    /// <remarks>Выгодя для всех товаров</remarks>
    public class ProductSegmentCondition : IBenefitCondition
    {
        public ProductSegmentCondition(Guid productSegmentId)
        {
            this.Type = ConditionType.OnProductSegment;
            this.ProductSegmentId = productSegmentId;
        }

        public ConditionType Type { get; protected set; }

        /// <summary>
        /// Идентификатор сегмента товаров,
        /// на которые распространяются выгоды
        /// </summary>
        public Guid ProductSegmentId { get; protected set; }

        /// <summary>
        /// Сегмент товаров,
        /// на которые распространяются выгоды
        /// </summary>
        public ProductSegment ProductSegment { get; protected set; }

        /// <summary>
        /// Copies the segment's Id so ProductSegmentId matches it. Check needs a segment set here.
        /// </summary>
        public void UpdateProductSegment(ProductSegment productSegment)
        {
            this.ProductSegment = productSegment;
            ProductSegmentId = productSegment.Id;

        }

        /// <summary>
        /// Выполняется ли условия для выгоды
        /// </summary>
        /// <param name="purchase">Покупка</param>
        /// <param name="product">Продукт в покупке</param>
        /// <returns></returns>
        public bool Check(Purchase purchase, PurchaseProduct product)
        {
            // Only the given product is tested, not the rest of the purchase. With All set,
            // ProductIds and product are never read, so product may be null. Otherwise
            // ProductSegment and product must both be non-null.
            if (this.ProductSegment.All || this.ProductSegment.ProductIds.Contains(product.ProductId))
            {
                return true;
            }

            return false;
        }
    }
}
