/*
 * A bounded list with the newest item first: each push adds at the front and, once past capacity,
 * drops the last item. Both operations lock on the list, so pushes and lookups from several
 * threads do not overlap. With a capacity of 0 or less, every push is removed at once.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline
{
    /// <summary>Keeps the last <c>capacity</c> items pushed; the oldest drops out.</summary>
    public class CircularBuffer<T>
    {
        private readonly LinkedList<T> _items = new LinkedList<T>();
        private readonly int _capacity;

        public CircularBuffer(int capacity)
        {
            _capacity = capacity;
        }

        public void PushFront(T item)
        {
            lock (_items)
            {
                _items.AddFirst(item);
                if (_items.Count > _capacity) _items.RemoveLast();
            }
        }

        public bool Contains(T item)
        {
            lock (_items)
            {
                // Walks the linked list with default equality, costing up to capacity comparisons.
                return _items.Contains(item);
            }
        }
    }
}
