/*
 * Declares saving an entity, and inherits the NeedProcess yes-or-no test on an entity.
 */
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.EntityStorage
{
    public interface IEntityStorage : INeedProcessEntity
    {
        void Save(Entity entity);
    }
}
