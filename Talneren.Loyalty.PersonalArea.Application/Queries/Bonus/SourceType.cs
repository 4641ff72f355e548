/*
 * Origin of a bonus operation, a purchase or a manual entry, fixed at 0 and 1.
 */
namespace Talneren.Loyalty.PersonalArea.Application.Queries.Bonus
{
    public enum SourceType
    {
        Purchase = 0,
        Manual = 1
    }
}
