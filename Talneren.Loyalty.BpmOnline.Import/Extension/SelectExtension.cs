/*
 * Appends optional equality conditions to a Select that already has a Where clause, since each one
 * is joined with And.
 */
namespace Talneren.Loyalty.BpmOnline.Import.Extension
{
    using Terrasoft.Core.DB;

    public static class SelectExtension
    {
        /// <summary>
        /// Mutates and returns the same Select. Only null skips the condition; an empty string
        /// still adds "= ''".
        /// </summary>
        private static Select AddFilter(this Select select, string field, object value)
        {
            if (value != null)
            {
                select.And(field).IsEqual(Column.Parameter(value));
            }
            return select;
        }
        
        public static Select AddMobilePhoneFilter(this Select select, string mobilePhone)
        {
            select.AddFilter("MobilePhone", mobilePhone);
            return select;
        }
        
        public static Select AddEmailFilter(this Select select, string email)
        {
            select.AddFilter("Email", email);
            return select;
        }
    }
}
