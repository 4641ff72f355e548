/*
 * Column data kinds numbered from 1, so default 0 matches none.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum ColumnType
    {
        String = 1,
        Integer,
        Double,
        Boolean,
        DateTime,
    }
}
