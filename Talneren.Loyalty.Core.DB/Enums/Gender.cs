/*
 * Two gender values; Male, value 0, is the default for unset fields.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum Gender
    {
        Male,
        Female
    }
}
