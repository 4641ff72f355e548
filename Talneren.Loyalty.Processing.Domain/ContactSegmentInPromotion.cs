/*
 * Links a contact segment to a promotion, and copies the segment's id next to the reference so
 * both come from the same object.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class ContactSegmentInPromotion
{
    public ContactSegment ContactSegment { get; protected set; } = null!;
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
