/*
 * Contract for handlers that are given an updated entity to act on.
 */
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers
{
    public interface IOnUpdatedHandler
    {
        void OnUpdated(Entity entity);
    }
}
