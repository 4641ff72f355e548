/*
 * Storage contract exposing the push table, together with unit-of-work, migration and reset
 * operations.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Push.Domain;

namespace Talneren.Push.Application
{
    public interface IStorage : IUnitOfWork, IMigrator, IDisposable
    {
        DbSet<PushInfo> Push { get; set; }

        void Reset();
    }
}
