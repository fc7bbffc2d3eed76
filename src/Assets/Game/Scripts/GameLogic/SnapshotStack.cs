/*
 * A fixed pool of snapshot objects, all allocated in the constructor, used as a bounded stack:
 * _current indexes the top item and is -1 when the stack is empty. A Push past the limit moves the
 * oldest item to the end of the list and clears it instead of allocating. Pop only moves the index
 * and leaves the object in place for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    public class SnapshotStack<T> where T : class, IEntityStateSnapshot, new()
    {
        private List<T> _list;
        private int _size;
        private int _limit;
        private int _current;

        public int Count => _current + 1;

        public int Limit
        {
            get => _limit;
            set => _limit = Mathf.Clamp(value, 1, _size);
        }

        public int MaxReachableLimit => _size;

        public SnapshotStack(int size, int limit)
        {
            // Size is at least 1 and the limit lies between 1 and size; for example, size 0 with
            // limit 5 becomes size 1 with limit 1.
            _size = Mathf.Max(size, 1);
            _limit = Mathf.Clamp(limit, 1, _size);
            _current = -1;
            _list = new List<T>(_size);

            for (var i = 0; i < _size; i++)
            {
                _list.Add(new T());
            }
        }

        /// <summary>
        /// Returns the next item on top of the stack.
        /// When the limit has been reached the eldest item is recycled.
        /// </summary>
        public T Push()
        {
            if (_current + 1 < _limit)
            {
                _current++;
            }
            else
            {
                // Limit reached: _current stays at _limit - 1 while the list rotates so the eldest
                // slot leaves the bottom.
                var item = _list[0];

                // With a limit of 1, the single slot is handed back as it is.
                if (_limit == 1)
                {
                    return item;
                }

                _list.RemoveAt(0);
                _list.Add(item);
                item.Clear();
            }

            return _list[_current];
        }

        /// <summary>
        /// Removes and returns the current snapshot
        /// </summary>
        public T Pop()
        {
            if (_current < 0)
            {
                return null;
            }

            var result = _list[_current];
            _current--;

            return result;
        }

        /// <summary>
        /// Returns current snapshot
        /// </summary>
        public T Peek()
        {
            if (_current < 0)
            {
                return null;
            }

            return _list[_current];
        }

        /// <summary>
        /// Clears every pooled object, not only the used ones, and empties the stack.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < _list.Count; i++)
            {
                _list[i].Clear();
            }

            _current = -1;
        }
    }
}
