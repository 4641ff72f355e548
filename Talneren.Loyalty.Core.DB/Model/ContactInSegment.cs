/*
 * Links a contact to a segment by their two Ids only, with no navigation objects; nothing here
 * checks that either Id exists or that the pair is unique.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Реляционная таблица, показывающая, какие контакты принадлежат каким сегментам
    /// </summary>
    public class ContactInSegment
    {
        public Guid ContactId { get; set; }

        public Guid SegmentId { get; set; }

        public ContactInSegment(Guid contactId, Guid segmentId)
        {
            ContactId = contactId;
            SegmentId = segmentId;
        }

        protected ContactInSegment()
        {
        }
    }
}
