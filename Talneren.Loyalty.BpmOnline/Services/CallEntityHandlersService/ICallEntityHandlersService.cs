/*
 * Calls entity handlers for one or many entities, and inserts or updates an entity, optionally
 * through a given DBExecutor that defaults to null.
 */
using System.Collections.Generic;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService
{
    public interface ICallEntityHandlersService
    {
        void CallHandlers(IList<Entity> entities);
        void CallHandlers(Entity entity);
        void InsertEntity(Entity entity, DBExecutor dbExecutor = null);
        void UpdateEntity(Entity entity, DBExecutor dbExecutor = null);
    }
}
