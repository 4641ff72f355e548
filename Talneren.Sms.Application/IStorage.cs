/*
 * Storage for SMS records, written by the event handler and read by the list query.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Sms.Domain;

namespace Talneren.Sms.Application
{
    public interface IStorage : IUnitOfWork,
        IMigrator
    {
        DbSet<SmsInfo> Sms { get; set; }

        void Reset();
    }
}
