/*
 * Finds a price list by its Guid id.
 */
using System;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IPriceListStorage
    {
        PriceList GetById(Guid id);
    }
   
}
