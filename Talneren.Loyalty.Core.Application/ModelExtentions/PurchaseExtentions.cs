/*
 * Changes purchase fields and checks a purchase against a benefit's conditions. The update methods
 * assign values in place, and several ignore null or empty input, so a value only replaces what it
 * actually carries. SatisfiesAllConditions requires every condition to pass and routes each one by
 * target type to a whole-purchase check or a segment check. Both checks compare an amount or a
 * quantity with the condition's range through CheckAmount. A gift discount whose segment matches
 * its first condition skips that condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Benefits;
using Talneren.Loyalty.Core.DB.Benefits.Conditions;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class PurchaseExtentions
    {
        public static void UpdateProducts(this Purchase purchase, IList<PurchaseProduct> products)
        {
            purchase.Products = products;

            // A zero or near-zero amount is filled from the product amounts, and an amount already
            // set is kept. Example: products of 150 and 50 with Amount 0 give 200.
            if (purchase.Amount < 0.001)
            {
                purchase.Amount = products.Sum(p => p.Amount);
            }
        }

        public static void UpdatePayments(this Purchase purchase, IList<Payment> payments)
        {
            purchase.Payments = payments;
            // Any payment sets the status to PartiallyPaid and an empty list sets New, whatever
            // the status was before.
            purchase.Status = payments.Count > 0 ? PurchaseStatus.PartiallyPaid : PurchaseStatus.New;
        }

        public static void Shipment(this Purchase purchase, DateTime shipmentDate)
        {
            // Marks the purchase completed without looking at its payments.
            purchase.Status = PurchaseStatus.Completed;
            purchase.ShipmentDate = shipmentDate;
        }

        public static void UpdatePaymentForm(this Purchase purchase, PaymentForm paymentForm)
        {
            purchase.PaymentForm = paymentForm;
        }

        public static void UpdateDeliveryMethod(this Purchase purchase, DeliveryMethod deliveryMethod)
        {
            purchase.DeliveryMethod = deliveryMethod;
        }

        public static void UpdateNumber(this Purchase purchase, string number)
        {
            // A null or empty number is ignored, so the current number stays.
            if (!string.IsNullOrEmpty(number))
            {
                purchase.Number = number;
            }
        }

        public static void UpdateAmount(this Purchase purchase, double? amount)
        {
            // A null amount leaves the stored amount untouched; zero is written like any other
            // value.
            if (amount != null)
            {
                purchase.Amount = amount.Value;
            }
        }

        public static void UpdateCustomFields(this Purchase purchase, Dictionary<string, object> customFields)
        {
            // A null dictionary keeps the existing custom fields; a non-null one replaces them
            // entirely.
            if (customFields != null)
            {
                purchase.CustomFields = customFields;
            }
        }

        public static void UpdatePromoCodes(this Purchase purchase, IList<PromoCodeInPurchase> promoCodes)
        {
            purchase.PromoCodes = promoCodes;
        }

        /// <summary>
        /// Покупка удовлетворяют всем условиям
        /// </summary>
        public static bool SatisfiesAllConditions(this Purchase purchase, PurchaseBenefit benefit,
            IProductInSegmentStorage productInSegmentStorage)
        {
            if (benefit.IsGiftDiscountForSet())
            {
                // When the discounted segment is the one named by the first condition, that
                // condition is left out. Only the conditions from index 1 on are checked, each as
                // a segment condition whatever its target type.
                if (benefit.Discount.SegmentId == benefit.Conditions[0].SegmentId)
                {
                    for (var i = 1; i < benefit.Conditions.Count; i++)
                    {
                        if (!CheckConditionForSegment(purchase, benefit.Conditions[i], productInSegmentStorage))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            // Otherwise every condition must pass; an empty condition list yields true.
            foreach (var condition in benefit.Conditions)
            {
                if (!SatisfiesCondition(purchase, condition, productInSegmentStorage))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Проверяет удовлетворяет ли количественный показатель (сумма покупки или количество товаров) указанным параметрам условия
        /// </summary>
        private static bool CheckAmount(this Purchase purchase, BenefitCondition condition, double amount)
        {
            // Both bounds are inclusive, and a null AmountTo means no upper limit. Example: a
            // range from 100 to 500 accepts 100 and 500 but rejects 500.01.
            if (amount < condition.AmountFrom)
            {
                return false;
            }

            if (condition.AmountTo != null)
            {
                if (amount > condition.AmountTo.Value)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool SatisfiesCondition(this Purchase purchase, BenefitCondition condition, IProductInSegmentStorage productInSegmentStorage)
        {
            switch (condition.TargetType)
            {
                case TargetType.ForPurchase:
                    return CheckConditionForPurchase(purchase, condition);
                case TargetType.ForSegment:
                    return CheckConditionForSegment(purchase, condition, productInSegmentStorage);
                default:
                    // An unknown target type fails the condition, and with it the whole benefit.
                    return false;
            }
        }

        /// <summary>
        /// Проверяет удовлетворяет ли покупка данному условию
        /// </summary>
        private static bool CheckConditionForPurchase(this Purchase purchase, BenefitCondition condition)
        {
            switch (condition.Type)
            {
                case ConditionType.Amount:
                    // Compares the purchase's stored Amount, not a sum of product amounts.
                    return CheckAmount(purchase, condition, purchase.Amount);
                case ConditionType.Quantity:
                    // Sums the quantities of all products, with no segment filter.
                    var quantity = purchase.Products.Sum(p => p.Quantity);

                    return CheckAmount(purchase, condition, quantity);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Проверяет удовлетворяет ли покупка данному условию
        /// </summary>
        private static bool CheckConditionForSegment(this Purchase purchase, BenefitCondition condition, IProductInSegmentStorage productInSegmentStorage)
        {
            switch (condition.Type)
            {
                case ConditionType.Amount:
                    // Only products the condition's segment contains add to the sum; with All set
                    // on the segment, every product counts.
                    var sum = 0d;
                    foreach (var product in purchase.Products)
                    {
                        if (condition.Segment.ContainsProduct(product.Product, productInSegmentStorage))
                        {
                            sum += product.Amount;
                        }
                    }

                    return CheckAmount(purchase, condition, sum);
                case ConditionType.Quantity:
                    // Sums the quantities of segment products the same way and scans every product
                    // before comparing, so both bounds apply.
                    var quantity = 0d;
                    foreach (var purchaseProduct in purchase.Products)
                    {
                        if (condition.Segment.ContainsProduct(purchaseProduct.Product, productInSegmentStorage))
                        {
                            quantity += purchaseProduct.Quantity;
                        }
                    }

                    return CheckAmount(purchase, condition, quantity);
                default:
                    return false;
            }
        }

        public static void UpdateContact(this Purchase purchase, Contact contact)
        {
            purchase.Contact = contact;
        }
    }
}
