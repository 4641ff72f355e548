using System;
using System.Linq;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit
{
    /// <summary>
    /// Условия скидки
    /// </summary>
    public class Discount: IValueObject
    {
        /// <summary>
        /// Для всех товаров из покупки
        /// </summary>
        private const int AllProducts = 0;

        /// <summary>
        /// Для всего чека
        /// </summary>
        private const int Receipt = -1;

        /// <summary>
        /// На покупку или на сегмент товаров
        /// </summary>
        public TargetType TargetType { get; protected set; }

        /// <summary>
        /// Размер скидки
        /// </summary>
        public double Amount { get; protected set; }

        /// <summary>
        /// Тип размера скидки
        /// </summary>
        public AmountType AmountType { get; protected set; }

        /// <summary>
        /// Число товаров для скидки
        /// </summary>
        public int ProductQuantity { get; protected set; }

        /// <summary>
        /// Сегмент товаров для скидки
        /// Если скидка на покупку - null
        /// </summary>
        public ProductSegment? Segment { get; set; }
        
        /// <summary>
        /// ИД сегмента товаров для скидки
        /// Если скидка на покупку - null
        /// </summary>
        public Guid? SegmentId { get; protected set; }
        
        /// <summary>
        /// Скидки подарков по сетам
        /// Распределять поровну
        /// </summary>
        public bool DistributeGiftAmount { get; protected set; }
        
        /// <summary>
        /// Тип условия если указан подарок по набору
        /// Скидка за каждый набор
        /// Скидка один раз
        /// </summary>
        public SetUsingType SetUsingType { get; protected set; }

        /// <summary>
        /// Purchase-level discount, so Segment and SegmentId stay null. ProductQuantity 0 means all
        /// products and -1 means the whole receipt.
        /// </summary>
        public Discount(double amount, AmountType amountType = AmountType.Percent, int productQuantity = AllProducts, bool distributeGiftAmount = false, SetUsingType setUsingType = SetUsingType.ForEverySet)
        {
            Amount = amount;
            AmountType = amountType;
            ProductQuantity = productQuantity;
            TargetType = TargetType.ForPurchase;
            DistributeGiftAmount = distributeGiftAmount;
            SetUsingType = setUsingType;
        }

        /// <summary>
        /// Segment discount. The segment must be non-null because its Id is copied into SegmentId.
        /// </summary>
        public Discount(double amount, AmountType amountType, ProductSegment segment, int productQuantity = AllProducts, bool distributeGiftAmount = false, SetUsingType setUsingType = SetUsingType.ForEverySet)
        {
            Amount = amount;
            AmountType = amountType;
            Segment = segment;
            SegmentId = Segment.Id;
            ProductQuantity = productQuantity;
            TargetType = TargetType.ForSegment;
            DistributeGiftAmount = distributeGiftAmount;
            SetUsingType = setUsingType;
        }
        
        /// <summary>
        /// Zero discount used to fill unused slots. ProductQuantity keeps its default 0, so
        /// OnAllProducts returns true.
        /// </summary>
        public static Discount Empty()
        {
            return new Discount
            {
                Amount = 0
            };
        }

        protected Discount()
        {
        }

        /// <summary>
        /// Всем товарам
        /// </summary>
        public bool OnAllProducts()
        {
            return ProductQuantity == AllProducts;
        }

        /// <summary>
        /// По всем чекам и на весь чек
        /// </summary>
        public bool OnReceipt()
        {
            return ProductQuantity == Receipt;
        }

        /// <returns>true если скидку можно применить для покупки с учетом условий</returns>
        public bool CanApplyForPurchase(Purchase purchase, IProductInSegmentStorage productInSegmentStorage)
        {
            // The receipt check runs before the target type is looked at, so a receipt-wide
            // discount applies to any purchase, even an empty one.
            if (OnReceipt())
            {
                return true;
            }
            
            double quantity;
            switch (TargetType)
            {
                case TargetType.ForPurchase:
                    if (OnAllProducts())
                    {
                        return true;
                    }
                    
                    // Quantities are summed across all products. For example, 1.5 and 2 against
                    // ProductQuantity 3 gives 3.5, which passes.
                    quantity = purchase.Products.Sum(p => p.Quantity);
                    
                    return quantity >= ProductQuantity;
                case TargetType.ForSegment:
                    // Without a required count, one product from the segment is enough.
                    if (OnAllProducts())
                    {
                        foreach (var product in purchase.Products)
                        {
                            if (Segment.ContainsProduct(product.Product, productInSegmentStorage))
                                return true;
                        }
                        return false;
                    }

                    quantity = 0;
                    foreach (var product in purchase.Products)
                    {
                        if (Segment.ContainsProduct(product.Product, productInSegmentStorage))
                        {
                            quantity += product.Quantity;
                            // Returns as soon as the segment total reaches the required count. For
                            // example, quantities 2 then 1 against 3 stop at the second product.
                            if (quantity >= ProductQuantity)
                                return true;
                        }
                    }
                    return false;
            }

            // Reached only for a target type other than purchase or segment.
            return false;
        }

    }
}
