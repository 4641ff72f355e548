/*
 * Remembers the last few saved entities and runs entity handlers on each save. Through
 * NeedProcess, other code can skip an entity that was just saved here.
 */
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.EntityStorage
{
  public class EntityStorage : IEntityStorage, INeedProcessEntity
  {
    private readonly ICallEntityHandlersService _callEntityHandlersService;
    /// <summary>
    /// Holds at most 8 recent entities, so only recently saved ones are recognized.
    /// </summary>
    private readonly CircularBuffer<Entity> _buffer = new CircularBuffer<Entity>(8);

    public EntityStorage(ICallEntityHandlersService callEntityHandlersService)
    {
      _callEntityHandlersService = callEntityHandlersService;
    }
    
    public void Save(Entity entity)
    {
      // The entity is recorded before the handlers run, so a NeedProcess check made during those
      // handlers already returns false for it.
      _buffer.PushFront(entity);
      _callEntityHandlersService.CallHandlers(entity);
    }

    public bool NeedProcess(Entity entity)
    {
      return !_buffer.Contains(entity);
    }
  }
}
