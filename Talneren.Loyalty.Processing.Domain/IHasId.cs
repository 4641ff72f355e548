/*
 * Exposes a Guid Id for the entities that carry one.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain
{
    public interface IHasId
    {
        public Guid Id { get; }
    }
}
