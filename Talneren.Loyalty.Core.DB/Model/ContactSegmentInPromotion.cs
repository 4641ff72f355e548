/*
 * Attaches one contact segment to a promotion, copying the segment's Id into ContactSegmentId at
 * construction so key and reference agree; a null segment throws NullReferenceException.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Позволяет прикрепить сегменты контактов к бонусным акциям
    /// </summary>
    public class ContactSegmentInPromotion
    {
        public ContactSegment ContactSegment { get; protected set; }

        public Guid ContactSegmentId { get; protected set; }

        public ContactSegmentInPromotion(ContactSegment segment)
        {
            ContactSegment = segment;
            ContactSegmentId = segment.Id;
        }

        protected ContactSegmentInPromotion()
        {
        }
    }
}
