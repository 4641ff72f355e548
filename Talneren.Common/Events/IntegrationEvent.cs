/*
 * Base of integration events; EventId defaults to a new Guid for each instance unless a caller
 * sets one.
 */
using System;

namespace Talneren.Common.Events
{
    public class IntegrationEvent
    {
        public Guid EventId { get; set; } = Guid.NewGuid();

        public string From { get; set; }

        public Guid WorkspaceId { get; set; }
    }
}
