/*
 * Exposes a read-only Guid Id for implementing types.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Interfaces
{
    public interface IHasId
    {
        public Guid Id { get; }
    }
}
