using Talneren.Common.Events;
using System;

namespace Talneren.Loyalty.IntegrationEvents.User
{
    /// <summary>
    /// Links the loyalty system's user Id to our contact Id for the same user.
    /// </summary>
    public class UserRegistrationConfirmedEvent : IntegrationEvent
    {
        /// <summary>
        /// Loyalty system Id for the user.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Our (source) system Id for the user.
        /// </summary>
        public Guid ContactId { get; set; }
    }
}
