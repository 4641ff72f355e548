/*
 * Declares a check of whether a contact belongs to a contact segment.
 */
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.Interfaces;

public interface IContactInSegmentStorage
{
    public bool ContactExistInSegment(Contact contact, ContactSegment segment);
}
