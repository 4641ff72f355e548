using System;
using System.Reflection;
using Talneren.Loyalty.Core.DB.Interfaces;
using Talneren.Loyalty.Core.DB.Model;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Base entity
    /// </summary>
    public class BaseEntity : IHasId
    {
        /// <summary> Идентификатор записи </summary>
        public Guid Id { get; protected set; }

        /// <summary> Id источника создания записи </summary>
        public Guid? ItemSource { get; set; }

        /// <summary> Создание записи </summary>
        public DateTime? CreatedOn { get; set; }

        /// <summary> Изменение записи </summary>
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Looks up a public property on the runtime type by exact name. An unknown name makes
        /// GetProperty return null, so the call throws.
        /// </summary>
        public object GetColumnValue(string columnName) => GetType().GetProperty(columnName).GetValue(this);

        /// <summary>
        /// The value must be assignable to the property's type, or SetValue throws. An unknown name
        /// throws here as well.
        /// </summary>
        public void SetColumnValue(string columnName, object value) => GetType().GetProperty(columnName).SetValue(this, value);
    }
}
