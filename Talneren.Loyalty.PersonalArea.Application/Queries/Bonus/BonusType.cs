/*
 * Declares the two bonus kinds, Purchase and Manual, as an enum.
 */
namespace Talneren.Loyalty.PersonalArea.Application.Queries.Bonus
{
    public enum BonusType
    {
        Purchase, Manual
    }
}
