/*
 * Machine-readable error codes, written as lowercase snake_case strings, for domain failures:
 * missing shops, clients, products, purchases, promo codes, cash desks and brands, blocked cards,
 * duplicate purchases or refunds, promo code misuse, and bonus shortfalls.
 */
namespace Talneren.Loyalty.Processing.Domain.Exceptions
{
    public static class Errors
    {
        public const string ShopNotFound = "shop_not_found";
        public const string ClientNotFound = "client_not_found";
        public const string CardBlocked = "card_blocked";
        public const string ProductNotFound = "product_not_found";
        public const string PurchaseAlreadyConfirmed = "purchase_already_confirmed";
        public const string PurchaseAlreadyExists = "purchase_already_exists";
        public const string NotEnoughBonus = "not_enough_bonus";
        public const string PurchaseNotFound = "purchase_not_found";
        public const string RefundAlreadyExists = "refund_already_exists";
        /// <summary>
        /// The code text differs from the constant name here: it reads purchase_has_been_canceled.
        /// </summary>
        public const string PurchaseCanceled = "purchase_has_been_canceled";
        public const string PromoCodeNotFound = "promocode_not_found";
        public const string PromocodeIssuedForAnotherContact = "promocode_issued_for_another_contact";
        public const string PromocodeAlreadyUsed = "promocode_already_used";
        public const string CashdeskNotFound = "cashdesk_not_found";
        public const string BrandNotFound = "brand_not_found";
        /// <summary>
        /// Distinct from NotEnoughBonus, which carries its own separate code.
        /// </summary>
        public const string BonusAmountToPayMoreThanAvailable = "bonus_amount_to_pay_more_than_available";
        public const string PromocodeNotActiveYet = "promocode_not_active_yet";
        public const string PromocodeExpired = "promocode_expired";
    }
}
