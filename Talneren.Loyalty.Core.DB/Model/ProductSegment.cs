using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Product Segment
    ///
    /// Products can be filtered directly without segments.
    /// </summary>
    public class ProductSegment : BaseEntity
    {
        public string Name { get; set; }

        /// <summary>
        /// True means the segment covers all products; it is set from isAllProducts.
        /// </summary>
        public bool All { get; set; }

        protected ProductSegment()
        {
        }

        public ProductSegment(Guid id, string name, bool isAllProducts)
        {
            Id = id;
            Name = name;
            All = isAllProducts;
        }
    }
}
