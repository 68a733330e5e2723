using System;
using System.Collections.Generic;

namespace Brilara.DiskProfiler
{
    /// <summary>
    /// Thread safe list.
    /// </summary>
    public sealed class ThreadSafeList<T>
    {
        /// <summary>
        /// Every access goes through _locker. Items keep insertion order, with index 0 being the
        /// oldest.
        /// </summary>
        private readonly List<T> _list = [];
        private readonly object _locker = new();

        #region Class properties

        /// <summary>
        /// Gets the items count.
        /// </summary>
        public int Count
        {
            // The count can change as soon as the lock is released. Rely on the return values of
            // the extract methods instead.
            get
            {
                lock (_locker)
                {
                    return _list.Count;
                }
            }
        }
        #endregion Class properties

        #region Class methods

        //
        // Add Region
        //
        #region Add

        /// <summary>
        /// Inserts an item to the end of the list.
        /// </summary>
        public void Add(T item)
        {
            lock (_locker)
            {
                _list.Add(item);
            }
        }

        /// <summary>
        /// Adds an array of items to the end of the list.
        /// </summary>
        /// <param name="items">An array of items.</param>
        public void Add(T[] items)
        {
            // A null array throws before the lock is taken. Holding the lock for the whole loop
            // keeps the batch contiguous.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            lock (_locker)
            {
                foreach (T item in items)
                {
                    _list.Add(item);
                }
            }
        }
        #endregion Add

        //
        // Extract Region
        //
        #region Extract

        /// <summary>
        /// Extracts the oldest item inside the list.
        /// </summary>
        /// <param name="item">Extracted item.</param>
        /// <returns>True if any items are available,
        /// false if the list is empty in which cse
        /// <typeparamref name="item"/> contains the value for type T.</returns>
        public bool ExtractOldest(out T item)
        {
            lock (_locker)
            {
                if (_list.Count == 0)
                {
                    // item is null for reference types and zero for numeric types.
                    item = default;
                    return false;
                }
                item = _list[0];
                // RemoveAt(0) shifts all remaining items, so each extraction costs time
                // proportional to the list length.
                _list.RemoveAt(0);
                return true;
            }
        }

        /// <summary>
        /// Extracts the oldest item inside the list without removing it.
        /// </summary>
        /// <param name="item">Extracted item.</param>
        /// <returns>True if any items are available,
        /// false if the list is empty in which cse
        /// <typeparamref name="item"/> contains the value for type T.</returns>
        public bool PeekOldest(out T item)
        {
            lock (_locker)
            {
                if (_list.Count == 0)
                {
                    item = default;
                    return false;
                }
                item = _list[0];
                return true;
            }
        }

        /// <summary>
        /// Extracts all items and returns an array with the values 
        /// and clears the internal list.
        /// </summary>
        /// <param name="count">Count of the returned items.</param>
        /// <returns>Array of <typeparamref name="T"/> values.</returns>
        public T[] ExtractAll(out int count)
        {
            lock (_locker)
            {
                // Copying and clearing under one lock means no item is lost or returned twice
                // between the two steps.
                T[] list = _list.ToArray();
                count = list.Length;
                _list.Clear();
                return list;
            }
        }

        /// <summary>
        /// Extracts all items and returns an array with the values.
        /// The content of the internal list remains unchanged.
        /// </summary>
        /// <param name="count">Count of the returned items.</param>
        /// <returns>Array of <typeparamref name="T"/> values.</returns>
        public T[] PeekAll(out int count)
        {
            lock (_locker)
            {
                count = _list.Count;
                return _list.ToArray();
            }
        }

        /// <summary>
        /// Extracts count items and returns an array with the values
        /// and removes them from the internal list.
        /// </summary>
        /// <param name="howMany">How many items to extract.</param>
        /// <param name="count">Count of the returned items.</param>
        /// <returns>Array of <typeparamref name="T"/> values.</returns>
        public T[] Extract(int howMany, out int count)
        {
            lock (_locker)
            {
                // howMany must not be negative, because a negative size makes the array allocation
                // throw. Asking for 5 with 3 stored returns 3 items and count 3, and 0 returns an
                // empty array.
                int iterations = Math.Min(howMany, _list.Count);

                T[] tempList = new T[iterations];

                for (int i = 0; i < iterations; ++i)
                {
                    tempList[i] = _list[i];
                }
                // This removes exactly the items copied above, which are the oldest ones.
                _list.RemoveRange(0, iterations);

                count = tempList.Length;
                return tempList;
            }
        }

        /// <summary>
        /// Extracts count items and returns an array with the values.
        /// The content of the internal list remains unchanged.
        /// </summary>
        /// <param name="howMany">How many items to extract.</param>
        /// <param name="count">Count of the returned items.</param>
        /// <returns>Array of <typeparamref name="T"/> values.</returns>
        public T[] Peek(int howMany, out int count)
        {
            lock (_locker)
            {
                int iterations = Math.Min(howMany, _list.Count);

                T[] tempList = new T[iterations];

                for (int i = 0; i < iterations; ++i)
                {
                    tempList[i] = _list[i];
                }
                count = tempList.Length;
                return tempList;
            }
        }

        /// <summary>
        /// Clears the internal items.
        /// </summary>
        public void Clear()
        {
            lock (_locker)
            {
                _list.Clear();
            }
        }
        #endregion Extract
        #endregion Class methods
    }
}
