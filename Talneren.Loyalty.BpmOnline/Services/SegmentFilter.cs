/*
 * Plain data holder for one segment: its schema, name, id, a prepared Select, an IsAll flag and
 * its SegmentType.
 */
using System;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services
{
    public class SegmentFilter
    {
        public string Schema { get; set; }

        public string Name { get; set; }

        public Guid Id { get; set; }

        public Select Select { get; set; }

        public bool IsAll { get; set; }

        public SegmentType Type { get; set; }
    }
}
