/*
 * Merge event for contacts: GoldenRecordId names the contact kept, and MergeRecordIds lists the
 * contacts merged into it.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.IntegrationEvents.Contact
{
  public class ContactMergedEvent : EntityIntegrationEvent
  {
    public Guid GoldenRecordId { get; set; }
    public List<Guid> MergeRecordIds { get; set; }
  }
}
