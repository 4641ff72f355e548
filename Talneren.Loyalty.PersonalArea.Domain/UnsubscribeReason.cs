/*
 * Holds an unsubscribe reason as a Guid plus a string code; a Subscription built with one copies
 * its Id into ReasonId.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class UnsubscribeReason : IHasId
    {
        public Guid Id { get; protected set; }
        public string Code { get; set; }

        /// <summary>
        /// Stores both values as given, with no check on the code.
        /// </summary>
        public UnsubscribeReason(Guid id, string code)
        {
            Id = id;
            Code = code;
        }

#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        protected UnsubscribeReason()
#pragma warning restore CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        {

        }
    }
}
