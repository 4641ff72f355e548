using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IProductSegmentStorage
    {
        ProductSegment GetById(int id);
    }
   
}
