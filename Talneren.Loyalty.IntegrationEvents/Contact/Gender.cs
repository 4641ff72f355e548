/*
 * Lists contact genders, and Male, with value 0, is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public enum Gender
    {
        Male,
        Female
    }
}
