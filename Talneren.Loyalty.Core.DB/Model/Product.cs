/*
 * Identifies a product by a required Code and an optional Name; the two-argument constructor
 * leaves Name null.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    public class Product : BaseEntity
    {
        public string? Name { get; set; }

        public string Code { get; set; }

        public Product(Guid id, string code)
        {
            Id = id;
            Code = code;
        }
        public Product(Guid id, string code, string name)
        {
            Id = id;
            Code = code;
            Name = name;
        }

        protected Product()
        {
        }
    }
}
