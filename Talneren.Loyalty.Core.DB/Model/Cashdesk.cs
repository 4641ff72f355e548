/*
 * Identifies a cash desk by a Guid Id and a free-form Code string, both set through the public
 * constructor.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    public class Cashdesk : BaseEntity
    {
        public string Code { get; set; }

        public Cashdesk(Guid id, string code)
        {
            Id = id;
            Code = code;
        }

        protected Cashdesk()
        {
        }
    }
}
