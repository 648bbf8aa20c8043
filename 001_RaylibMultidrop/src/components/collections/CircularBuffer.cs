using Raylib.Multidrop.model;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Raylib.Multidrop.components.collections
{
    /// <summary>
    /// Holds at most capacity items; when full, the oldest is overwritten, or Add throws if
    /// overwriting is off. Carries the unit of its values. Enumerators are cursors that stay valid
    /// while items are added: once at the end, MoveNext returns the items added since; a cursor
    /// overtaken by overwriting goes on at the oldest item left.
    /// </summary>
    internal class CircularBuffer<T> : ICollection<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly int capacity;
        private readonly bool overwrite;
        // Positions count all items ever added; first is the oldest held, added the next to add.
        private long first, added, cleared;

        public CircularBuffer(int capacity, bool overwrite)
        {
            this.capacity = capacity;
            this.overwrite = overwrite;
            Unit = Unit.Null;
        }

        public Unit Unit { get; set; }

        public int Count { get { lock (items) { return (int)(added - first); } } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item)
        {
            lock (items)
            {
                if (added - first == capacity)
                {
                    if (!overwrite) throw new InvalidOperationException("buffer full");
                    first++;
                }
                int slot = (int)((added - cleared) % capacity);
                if (slot == items.Count) items.Add(item);
                else items[slot] = item;
                added++;
            }
        }

        public void Clear()
        {
            lock (items)
            {
                items.Clear();
                first = cleared = added;
            }
        }

        public bool Contains(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            foreach (T t in this)
            {
                if (comparer.Equals(t, item)) return true;
            }
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (T t in this)
            {
                array[arrayIndex++] = t;
            }
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new Cursor(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal class Cursor : IEnumerator<T>
        {
            private long next;

            internal CircularBuffer<T> Buffer { get; private set; }

            public T Current { get; private set; }

            object IEnumerator.Current { get { return Current; } }

            internal Cursor(CircularBuffer<T> buffer)
            {
                Buffer = buffer;
            }

            public bool MoveNext()
            {
                lock (Buffer.items)
                {
                    if (next < Buffer.first) next = Buffer.first;
                    if (next >= Buffer.added) return false;
                    Current = Buffer.items[(int)((next - Buffer.cleared) % Buffer.capacity)];
                    next++;
                    return true;
                }
            }

            public void Reset()
            {
                next = 0;
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// An unbounded CircularBuffer, for imported data.
    /// </summary>
    internal class UnitList<T> : CircularBuffer<T>
    {
        public UnitList() : base(int.MaxValue, false)
        {
        }
    }

    /// <summary>
    /// The unit of a data collection, also reachable from its enumerators; Unit.Null when the
    /// collection carries none.
    /// </summary>
    internal static class ICollectionExtension
    {
        public static Unit GetUnitForCollection<T>(this ICollection<T> collection)
        {
            var buffer = collection as CircularBuffer<T>;
            return buffer != null ? buffer.Unit : Unit.Null;
        }

        public static Unit GetUnitForCollection<T>(this IEnumerator<T> enumerator)
        {
            var cursor = enumerator as CircularBuffer<T>.Cursor;
            return cursor != null ? cursor.Buffer.Unit : Unit.Null;
        }

        public static void SetUnitForCollection<T>(this ICollection<T> collection, Unit unit)
        {
            var buffer = collection as CircularBuffer<T>;
            if (buffer != null) buffer.Unit = unit;
        }
    }

    public interface IComposite<D> : IDisposable
    {
        D Composite { get; set; }
    }
}
