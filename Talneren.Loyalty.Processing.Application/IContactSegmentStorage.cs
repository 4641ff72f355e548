/*
 * Finds a contact segment by its Guid id.
 */
using System;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IContactSegmentStorage
    {
        ContactSegment GetById(Guid id);
    }
}
