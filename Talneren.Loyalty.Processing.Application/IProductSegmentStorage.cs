/*
 * Finds a product segment by its Guid id.
 */
using System;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IProductSegmentStorage
    {
        ProductSegment GetById(Guid id);
    }
   
}
