/*
 * Names a group of contacts that promotions can target.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Сегмент контактов
    ///
    /// Контакты можно дёргать напрямую.
    /// </summary>
    public class ContactSegment : BaseEntity
    {
        public string Name { get; set; }

        /// <summary>
        /// Stored from the isAllContacts constructor argument under the shorter name All.
        /// </summary>
        public bool All { get; set; }

        public ContactSegment(Guid id, string name, bool isAllContacts)
        {
            Id = id;
            Name = name;
            All = isAllContacts;
        }

        protected ContactSegment()
        {
        }
    }
}
