/*
 * Contract for handlers that are given a deleted entity to act on.
 */
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers
{
    public interface IOnDeletedHandler
    {
        void OnDeleted(Entity entity);
    }
}
