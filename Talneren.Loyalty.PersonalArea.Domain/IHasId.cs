/*
 * Exposes a read-only Guid Id; BaseEntity implements it for all of its subclasses.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public interface IHasId
        {
            Guid Id { get; }
        }
    }
