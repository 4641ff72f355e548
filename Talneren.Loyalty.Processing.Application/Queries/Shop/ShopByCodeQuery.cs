/*
 * Query for a shop by its code, answered with a ShopDto.
 */
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.Processing.Application.Queries.Shop
{
    public class ShopByCodeQuery : IQuery<ShopDto>
    {
        public string Code { get; set; }
    }
}
