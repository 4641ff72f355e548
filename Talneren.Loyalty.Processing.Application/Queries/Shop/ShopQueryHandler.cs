/*
 * Answers a shop-code query through the shop storage and copies the found shop's Id and name into
 * a ShopDto.
 */
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.Processing.Application.Queries.Shop
{
    public class ShopQueryHandler : IQueryHandler<ShopByCodeQuery, ShopDto>
    {
        private readonly IShopStorage _storage;

        public ShopQueryHandler(IShopStorage storage)
        {
            _storage = storage;
        }

        public ShopDto Ask(ShopByCodeQuery query)
        {
            var shop = this._storage.GetByCode(query.Code);

            if (shop != null)
            {
                return new ShopDto()
                {
                    Id = shop.Id,
                    Name = shop.Name
                };
            }

            // An unknown code yields null rather than an error result.
            return null;
        }
    }
}
