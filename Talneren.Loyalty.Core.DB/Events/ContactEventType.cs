/*
 * An event type with a code and an active flag. The public constructor takes the Id from the
 * caller rather than generating one.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Events
{
    public class ContactEventType
    {
        public Guid Id { get; protected set; }
        public string Code { get; set; }
        public bool IsActive { get; set; }

        public ContactEventType(Guid id, string code, bool isActive)
        {
            Id = id;
            Code = code;
            IsActive = isActive;
        }

        protected ContactEventType()
        {
        }
    }
}
