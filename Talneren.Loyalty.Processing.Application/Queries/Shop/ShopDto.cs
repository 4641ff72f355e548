/*
 * Shop lookup result carrying only the shop's Id and name.
 */
using System;

namespace Talneren.Loyalty.Processing.Application.Queries.Shop
{
    public class ShopDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
