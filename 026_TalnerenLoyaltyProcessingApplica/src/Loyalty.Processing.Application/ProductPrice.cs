namespace Talneren.Loyalty.Processing.Application
{
    public class ProductPrice
    {
        public long ProductId { get; set; }
        public int PriceListId { get; set; }
        public double Price { get; set; }

        public ProductPrice(long productId, int priceListId, double price)
        {
            ProductId = productId;
            PriceListId = priceListId;
            Price = price;
        }

        protected ProductPrice()
        {
        }
    }
}
