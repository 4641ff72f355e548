/*
 * A product with a name and code; Update replaces both together, and PurchaseProduct stores its Id
 * as ProductId.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Product : BaseEntity
    {
        public string Name { get; protected set; }

        public string Code { get; protected set; }

        public Product(Guid id, string name, string code)
        {
            Id = id;
            Name = name;
            Code = code;
        }

        public void Update(string name, string code)
        {
            Name = name;
            Code = code;
        }

        protected Product() { }
    }
}
