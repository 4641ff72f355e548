/*
 * Error codes kept as string constants, so callers share one spelling of each snake_case value.
 */
namespace Talneren.Loyalty.PersonalArea.Domain
{
    /// <summary>
    /// Because these are const, each value is copied into every assembly that uses it at compile
    /// time; changing a value needs those assemblies rebuilt too, and code comparing against the
    /// old text stops matching.
    /// </summary>
    public static class Errors
    {
        public const string PhoneOrEmailRequired = "phone_or_email_required";

        public const string IdOrPhoneRequired = "id_or_phone_required";

        public const string ContactAlreadyExists = "contact_already_exists";

        public const string InvalidCode = "invalid_code";

        public const string ShopNotFound = "shop_not_found";

        public const string ContactNotFound = "contact_not_found";

        public const string ContactPhoneEmpty = "contact_phone_is_empty";

        public const string SubscriptionNotFound = "subscription_not_found";

        public const string SubscriptionTypeNotFound = "subscription_type_not_found";

        public const string PhoneIsAlreadyExist = "phone_is_already_exist";

        public const string EmailIsAlreadyExist = "email_is_already_exist";

        public const string CardNotFound = "card_not_found";

        public const string CardIsAlreadyAttached = "card_is_already_attached";

        public const string PhoneAndEmailInBlackList = "phone_and_email_in_blacklist";

        public const string PhoneInBlackList = "phone_in_blacklist";

        public const string EmailInBlackList = "email_in_blacklist";

        public const string BrandNotFound = "brand_not_found";

        public const string CardBlocked = "card_blocked";

        public const string ExternalIdsIsNotUnique = "external_ids_is_not_unique";

        public const string PromoCodeHasNoContact = "promocode_has_no_contact";
    }
}
