/*
 * An unsubscribe reason with a code, identified by the caller's Id.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class UnsubscribeReason : BaseEntity
    {
        public string Code { get; set; }
        
        public UnsubscribeReason(Guid id, string code)
        {
            Id = id;
            Code = code;
        }

        protected UnsubscribeReason()
        {
        }
    }
}
