/*
 * Answers the SMS list query from storage without change tracking, optionally filtered by exact
 * recipient phone, newest first, then paged by Offset and Limit.
 */
using System.Linq;
using Talneren.Common.CQRS;
using Microsoft.EntityFrameworkCore;

namespace Talneren.Sms.Application.Queries.Sms
{
    public class SmsInfoListQueryHandler : IQueryHandler<SmsInfoListQuery, SmsInfoDto[]>
    {
        private readonly IStorage _storage;

        public SmsInfoListQueryHandler(IStorage storage)
        {
            _storage = storage;
        }

        public SmsInfoDto[] Ask(SmsInfoListQuery query)
        {
            var sms = _storage.Sms.AsNoTracking();

            // A null or empty phone means no filter; otherwise only exact matches are kept.
            if (!string.IsNullOrEmpty(query.Phone))
            {
                sms = sms.Where(x => x.Phone == query.Phone);
            }

            // Sorting happens before Skip and Take so that paging counts from the newest SMS; e.g.
            // Offset 20 and Limit 10 return the 21st to 30th newest, and Limit 0 returns an empty
            // array.
            return sms.Select(x => new SmsInfoDto
            {
                Id = x.Id.ToString(),
                Date = x.Date,
                Phone = x.Phone,
                Result = x.Result,
                SenderName = x.SenderName,
                Text = x.Text
            }).OrderByDescending(x => x.Date)
                .Skip(query.Offset)
                .Take(query.Limit)
                .ToArray();
        }
    }
}
