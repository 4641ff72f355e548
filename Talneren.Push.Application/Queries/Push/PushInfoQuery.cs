/*
 * Paged, newest-first listing of stored pushes that can be filtered by recipient phone. The
 * handler reads without change tracking, projects the rows to DTOs, and runs the query once at
 * ToArray.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;

#nullable enable

namespace Talneren.Push.Application.Queries.Push
{
    public class PushInfoQuery : IQuery<PushInfoDto[]>
    {
        public int Limit { get; set; }

        /// <summary>
        /// Offset is the number of newest pushes to skip. Limit is the maximum number to return.
        /// </summary>
        public int Offset { get; set; }
        
        public string? Phone { get; set; }
    }

    public class PushInfoQueryHandler : IQueryHandler<PushInfoQuery, PushInfoDto[]>
    {
        private readonly IStorage _storage;

        public PushInfoQueryHandler(IStorage storage)
        {
            _storage = storage;
        }

        public PushInfoDto[] Ask(PushInfoQuery query)
        {
            var pushes = _storage.Push.AsNoTracking();

            // A null or empty phone means no filter, so all pushes are listed.
            if(!string.IsNullOrEmpty(query.Phone)) 
                pushes = pushes.Where(x => x.Phone == query.Phone);
            
            return pushes.Select(x => new PushInfoDto
                {Id = x.Id.ToString(), Date = x.Date, Phone = x.Phone, Result = x.Result, Text = x.Text})
                .OrderByDescending(x => x.Date)
                .Skip(query.Offset).Take(query.Limit)
                .ToArray();
        }
    }
}
