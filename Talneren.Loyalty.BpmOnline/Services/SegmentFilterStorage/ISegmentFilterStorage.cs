/*
 * Declares loading segment filters for a folder schema and a list of ids, plus a second variant
 * named LoadSegmentFiltersFromDb with the same inputs.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.SegmentFilterStorage
{
    public interface ISegmentFilterStorage
    {
        IList<SegmentFilter> LoadSegmentFilters(string folderSchema, IList<Guid> ids);
        IList<SegmentFilter> LoadSegmentFiltersFromDb(string folderSchema, IList<Guid> ids);
    }
}
