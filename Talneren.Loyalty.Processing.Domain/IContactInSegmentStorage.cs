/*
 * Answers whether a contact belongs to a given contact segment.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public interface IContactInSegmentStorage
    {
        bool ContactExistInSegment(Contact contact, ContactSegment segment);
    }
}
