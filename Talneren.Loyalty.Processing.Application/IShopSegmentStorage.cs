/*
 * Finds a shop segment by its Guid id.
 */
using System;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IShopSegmentStorage
    {
        ShopSegment GetById(Guid id);
    }
   
}
