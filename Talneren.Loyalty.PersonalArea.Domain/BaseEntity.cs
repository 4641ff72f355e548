/*
 * Shared base for entities: a Guid Id that only subclasses set, optional timestamps, and reading
 * or writing any public property by its name through reflection.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class BaseEntity : IHasId
    {
        public Guid Id { get; protected set; }
        public Guid? ItemSource { get; set; }

        public DateTime? CreatedOn { get; set; }

        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// A name with no matching public property makes GetProperty return null, so the call
        /// throws NullReferenceException.
        /// </summary>
        public object GetColumnValue(string columnName)
        {
            return GetType().GetProperty(columnName).GetValue(this);
        }

        public void SetColumnValue(string columnName, object value)
        {
            GetType().GetProperty(columnName).SetValue(this, value);
        }
    }
}
