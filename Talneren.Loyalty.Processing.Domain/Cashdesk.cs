/*
 * A cash desk identified by a code that can be changed after construction.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class Cashdesk : BaseEntity
{
    public string Code { get; set; } = null!;

    public Cashdesk(Guid id, string code)
    {
        Id = id;
        Code = code;
    }

    protected Cashdesk()
    {
    }
}
