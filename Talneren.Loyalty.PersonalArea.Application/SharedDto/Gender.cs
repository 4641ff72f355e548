/*
 * Male and Female are fixed at 0 and 1, so a numeric cast to another enum maps by these values.
 */
namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
    public enum Gender
    {
        Male = 0,
        Female = 1
    }
}
