/*
 * Contract for handlers that are given an inserted entity to act on.
 */
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers
{
    public interface IOnInsertedHandler
    {
        void OnInserted(Entity entity);
    }
}
