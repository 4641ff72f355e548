/*
 * Validity units with implicit values 0 and 1, so an unset field defaults to Months.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public enum ValidityType
    {
        Months,
        Days
    }
}
