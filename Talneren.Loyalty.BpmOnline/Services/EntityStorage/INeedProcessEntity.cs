/*
 * Declares one yes-or-no test on a platform entity, which IEntityStorage inherits.
 */
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.EntityStorage
{
    public interface INeedProcessEntity
    {
        bool NeedProcess(Entity entity);
    }
}
