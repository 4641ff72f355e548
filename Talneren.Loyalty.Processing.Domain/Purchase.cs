/*
 * Models a purchase with its products, payments and promo codes, and decides whether it meets a
 * benefit's conditions. Status follows the payment list, and Amount follows the product amounts
 * unless an explicit amount is given; the constructor sets both and the Update methods keep them
 * in step. SatisfiesAllConditions sends each BenefitCondition, by target type, to a whole-purchase
 * or a per-segment check. Each check measures an amount or a quantity and tests it with
 * CheckAmount against the condition's inclusive range. PurchaseProduct holds one line item with
 * its discounts and the bonuses paid toward it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain
{
    public class Purchase : BaseEntity
    {
        public string ExternalId { get; protected set; }
        public string Number { get; protected set; }
        public PurchaseStatus Status { get; protected set; }
        public DateTime Date { get; protected set; }
        public DateTime ShipmentDate { get; protected set; }
        public Contact Contact { get; protected set; }
        public Shop Shop { get; protected set; }
        public Cashdesk Cashdesk { get; protected set; }

        public IList<Payment> Payments { get; protected set; }
        public IList<PurchaseProduct> Products { get; protected set; }
        public IList<PromoCodeInPurchase> PromoCodes { get; protected set; }
        public Dictionary<string, object> CustomFields { get; protected set; }
        public PaymentForm PaymentForm { get; protected set; }
        public DeliveryMethod DeliveryMethod { get; protected set; }
        public double Amount { get; protected set; }

        public Purchase(string externalId,
                        string number,
                        DateTime date,
                        Contact contact,
                        Shop shop,
                        Cashdesk cashdesk,
                        double? amount,
                        IList<Payment> payments,
                        IList<PurchaseProduct> products,
                        IList<PromoCodeInPurchase> promoCodes,
                        Dictionary<string, object> customFields,
                        PaymentForm? paymentForm,
                        DeliveryMethod? deliveryMethod)
        {
            Id = Guid.NewGuid();
            ExternalId = externalId;
            Number = number;
            Date = date;
            Contact = contact;
            Payments = payments;
            Shop = shop;
            Cashdesk = cashdesk;
            Products = products;
            PromoCodes = promoCodes;
            CustomFields = customFields;
            // A null payment form or delivery method becomes the enum's zero value rather than
            // staying unset.
            PaymentForm = paymentForm.GetValueOrDefault();
            DeliveryMethod = deliveryMethod.GetValueOrDefault();
            // The purchase counts as completed as soon as any payment exists; payments must be
            // non-null because Count is read.
            Status = payments.Count > 0
                ? PurchaseStatus.Completed
                : PurchaseStatus.UnCompleted;
            // An explicit amount wins even if it differs from the products; with no amount, lines
            // of 30 and 20 give 50.
            Amount = amount ?? products.Sum(p => p.Amount);
        }

        public void UpdateProducts(IList<PurchaseProduct> products)
        {
            Products = products;
            // Any amount set earlier through the constructor or UpdateAmount is overwritten by the
            // product sum, so call UpdateAmount after this if an explicit total must stay.
            Amount = products.Sum(p => p.Amount);
        }

        public void UpdatePayments(IList<Payment> payments)
        {
            Payments = payments;
            // An empty list sets the status back to UnCompleted, even after Shipment marked the
            // purchase completed.
            Status = payments.Count > 0
                ? PurchaseStatus.Completed
                : PurchaseStatus.UnCompleted;
        }

        public void Shipment(DateTime shipmentDate)
        {
            // Marks the purchase completed whether or not any payments are recorded.
            Status = PurchaseStatus.Completed;
            ShipmentDate = shipmentDate;
        }

        public void UpdatePaymentForm(PaymentForm paymentForm)
        {
            PaymentForm = paymentForm;
        }

        public void UpdateDeliveryMethod(DeliveryMethod deliveryMethod)
        {
            DeliveryMethod = deliveryMethod;
        }

        public void UpdateNumber(string number)
        {
            // A null or empty number is ignored, so the current number is kept.
            if (!string.IsNullOrEmpty(number))
            {
                Number = number;
            }
        }

        public void UpdateAmount(double? amount)
        {
            // Null means no change here; to recompute from products, use UpdateProducts.
            if (amount.HasValue)
            {
                Amount = amount.Value;
            }
        }

        public void UpdateCustomFields(Dictionary<string, object> customFields)
        {
            if (customFields != null)
            {
                CustomFields = customFields;
            }
        }

        public void UpdatePromoCodes(IList<PromoCodeInPurchase> promoCodes)
        {
            // Unlike UpdateCustomFields, this replaces the list even with null.
            PromoCodes = promoCodes;
        }

        public bool SatisfiesAllConditions(PurchaseBenefit benefit, IProductInSegmentStorage productInSegmentStorage)
        {
            // In this branch the first condition is skipped when the discount's segment equals
            // that condition's segment. The remaining conditions are then all checked as segment
            // conditions, whatever their TargetType. For example, with conditions A, B and C and
            // the discount on A's segment, only B and C are tested. Reading Conditions[0] expects
            // a non-empty list.
            if (benefit.IsGiftDiscountForSet())
            {
                var discountSegmentId = benefit.Discount.SegmentId;
                var firstConditionSegmentId = benefit.Conditions[0].SegmentId;

                if (discountSegmentId == firstConditionSegmentId)
                {
                    for (var k = 1; k < benefit.Conditions.Count; k++)
                    {
                        if (!CheckConditionForSegment(benefit.Conditions[k], productInSegmentStorage))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            // If the segments differ, or the benefit is not of that kind, every condition must
            // pass; an empty list passes, and any failing condition stops the loop at once.
            foreach (var condition in benefit.Conditions)
            {
                if (!SatisfiesCondition(condition, productInSegmentStorage))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both bounds are inclusive and AmountTo is optional. With AmountFrom 100 and AmountTo
        /// 500, both 100 and 500 pass and 500.01 fails; with a null AmountTo, any value from 100 up
        /// passes. Quantities go through the same check.
        /// </summary>
        private bool CheckAmount(BenefitCondition condition, double amount)
        {
            if (amount < condition.AmountFrom)
            {
                return false;
            }

            if ((condition.AmountTo != null) && (amount > condition.AmountTo.Value))
            {
                return false;
            }

            return true;
        }

        private bool SatisfiesCondition(BenefitCondition condition, IProductInSegmentStorage productInSegmentStorage)
        {
            switch (condition.TargetType)
            {
                case TargetType.ForPurchase:
                    return CheckConditionForPurchase(condition);

                case TargetType.ForSegment:
                    return CheckConditionForSegment(condition, productInSegmentStorage);

                // An unknown target type never satisfies a condition.
                default:
                    return false;
            }
        }

        private bool CheckConditionForPurchase(BenefitCondition condition)
        {
            switch (condition.Type)
            {
                case ConditionType.Amount:
                    return CheckAmount(condition, Amount);

                case ConditionType.Quantity:
                    // Quantity is the sum over all lines, so fractional quantities such as 1.5 kg
                    // count as they are.
                    var quantity = Products.Sum(p => p.Quantity);

                    return CheckAmount(condition, quantity);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Only lines whose product the segment contains add to the total. When no line matches,
        /// the total is 0, which passes only if AmountFrom is 0 or less. Each line asks the storage
        /// once per check.
        /// </summary>
        private bool CheckConditionForSegment(BenefitCondition condition, IProductInSegmentStorage productInSegmentStorage)
        {
            switch (condition.Type)
            {
                case ConditionType.Amount:
                    double amount = 0;
                    foreach (var purchaseProduct in Products)
                    {
                        if (condition.Segment.ContainsProduct(purchaseProduct.Product, productInSegmentStorage))
                        {
                            amount += purchaseProduct.Amount;
                        }
                    }

                    return CheckAmount(condition, amount);

                case ConditionType.Quantity:
                    double quantity = 0;
                    foreach (var purchaseProduct in Products)
                    {
                        if (condition.Segment.ContainsProduct(purchaseProduct.Product, productInSegmentStorage))
                        {
                            quantity += purchaseProduct.Quantity;
                        }
                    }

                    return CheckAmount(condition, quantity);

                default:
                    return false;
            }
        }

        public void UpdateContact(Contact contact)
        {
            Contact = contact;
        }

        /// <summary>
        /// Leaves every property unset, including Id, which the public constructor generates.
        /// </summary>
        protected Purchase() { }
    }

    /// <summary>
    /// One purchase line with its price, quantity, amount, discounts and the bonuses spent on it.
    /// </summary>
    public class PurchaseProduct : BaseEntity, ITargetProduct
    {
        public int Index { get; protected set; }
        public Guid ProductId { get; protected set; }
        public Product Product { get; protected set; }
        public double Price { get; protected set; }
        /// <summary>
        /// Quantity, Amount and PaidBonusesAmount are publicly settable; changing Amount here does
        /// not change the owning Purchase's Amount until UpdateProducts is called.
        /// </summary>
        public double Quantity { get; set; }
        public double Amount { get; set; }
        public double PaidBonusesAmount { get; set; }

        public List<ProductDiscount> Discounts { get; protected set; }
        public double? MinPrice { get; protected set; }
        /// <summary>
        /// Rounds half away from zero, unlike Money's banker's rounding, so a sum of 0.125 gives
        /// 0.13; null Discounts gives 0.
        /// </summary>
        public double TotalDiscount => Discounts == null ? 0d : Math.Round(Discounts.Sum(d => (double)d.Discount), 2, MidpointRounding.AwayFromZero);
        public Dictionary<string, object> CustomFields { get; protected set; }

        public PurchaseProduct(int index,
                               Product product,
                               double price,
                               double quantity,
                               double amount,
                               List<ProductDiscount> discounts = null,
                               double? minPrice = null,
                               Dictionary<string, object> customFields = null)
        {
            Index = index;
            Product = product;
            ProductId = product.Id;
            Price = price;
            MinPrice = minPrice;
            Quantity = quantity;
            Amount = amount;
            // Without discounts, the list starts empty and PaidBonusesAmount stays 0.
            if (discounts != null)
            {
                Discounts = discounts;
                // Only SpentBonus discounts count as paid bonuses; discounts of 10 spent-bonus and
                // 5 of another type give 10.
                PaidBonusesAmount = Discounts
                                    .Where(d => d.Type == Services.DiscountType.SpentBonus)
                                    .Sum(d => (double)d.Discount);
            }
            else
            {
                Discounts = new List<ProductDiscount>();
            }
            CustomFields = customFields;
        }

        public PurchaseProduct(int index,
                               Product product,
                               double price,
                               double quantity,
                               double amount,
                               double paidBonusesAmount,
                               double? minPrice = null)
        {
            Index = index;
            Product = product;
            ProductId = product.Id;
            Price = price;
            Quantity = quantity;
            Amount = amount;
            // Bonuses are floored to whole units, so 12.9 becomes 12; this constructor leaves
            // CustomFields null and starts with no discounts.
            PaidBonusesAmount = Math.Floor(paidBonusesAmount);
            MinPrice = minPrice;
            Discounts = new List<ProductDiscount>();
        }

        protected PurchaseProduct()
        {
            // Discounts starts empty with room for two entries.
            Discounts = new List<ProductDiscount>(2);
        }
    }
}
