using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Список цен
    /// </summary>
    public class PriceList : BaseEntity
    {
        /// <summary>
        /// Name price list
        /// </summary>
        public string Name { get; set; }

        protected PriceList()
        {
        }

        /// <summary>
        /// Name is the only required value besides Id.
        /// </summary>
        public PriceList(Guid id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
