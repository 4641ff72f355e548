using Talneren.Loyalty.Processing.Domain.BenefitCondition;
using System;
using System.Linq;

namespace Talneren.Loyalty.Processing.Domain.BenefitCondition
{
    /// <summary>
    /// Если в выбранном сегменте покупка введенное кол-во единиц из сегмента товаров
    /// </summary>
    public class ExistProductInSegmentCondition : IBenefitCondition
    {
        public ExistProductInSegmentCondition(Guid productSegmentId, double count)
        {
            this.Type = ConditionType.IfExistProductInSegment;
            this.ProductSegmentId = productSegmentId;
            this.Count = count;
        }

        public ConditionType Type { get; protected set; }

        /// <summary>
        /// Кол-во некоторого количества товаров
        /// </summary>
        public double Count { get; protected set; }

        /// <summary>
        /// Идентификатор сегмента товаров,
        /// которые должны быть в этой покупке
        /// </summary>
        public Guid ProductSegmentId { get; protected set; }

        /// <summary>
        /// Сегмент товаров,
        /// которые должны быть в этой покупке
        /// </summary>
        public ProductSegment ProductSegment { get; protected set; }

        /// <summary>
        /// Keeps ProductSegmentId in step with the assigned segment.
        /// </summary>
        public void UpdateProductSegment(ProductSegment productSegment)
        {
            this.ProductSegment = productSegment;
            ProductSegmentId = productSegment.Id;
        }

        /// <summary>
        /// Counts units across the whole purchase, not only the given product. ProductSegment must
        /// be set through UpdateProductSegment first. Example: segment lines with quantities 2 and
        /// 1.5 against Count 3 give 3.5, so the check passes.
        /// </summary>
        public bool Check(Purchase purchase, PurchaseProduct product)
        {
            var products = purchase.Products;

            // When the segment covers all products, every line's quantity counts.
            var countProd = this.ProductSegment.All
                ? products.Sum(x => x.Quantity)
                : products.Where(x => this.ProductSegment.ProductIds.Contains(x.ProductId)).Sum(x => x.Quantity);
            return countProd >= Count;
        }
    }
}
