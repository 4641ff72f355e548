/*
 * Column value types, numbered from 1, so 0 matches no member.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public enum ColumnType
    {
        String = 1, Integer = 2, Double = 3, Boolean = 4, DateTime = 5
    }
}
