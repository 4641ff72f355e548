/*
 * Models a workspace with a caller-supplied id and a UTC creation time.
 */
using System;

namespace Talneren.Loyalty.Processing.Workspaces.Domain
{
    public class Workspace
    {
        public Guid Id { get; protected set; }
        public DateTime CreatedOn { get; protected set; }

        public Workspace(Guid id)
        {
            Id = id;

            CreatedOn = DateTime.UtcNow;
        }

        /// <summary>
        /// Leaves Id and CreatedOn at their defaults.
        /// </summary>
        protected Workspace()
        {
        }
    }
}
