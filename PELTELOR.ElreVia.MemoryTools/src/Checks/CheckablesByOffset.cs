/*
 * Groups checkable items under integer offsets, allowing several per offset, and enumerates them
 * flattened as offset/item pairs, offset by offset in the sorted list's key order.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    class CheckablesByOffset : IEnumerable<KeyValuePair<int, ICheckable>>
    {
        LSortedList<int, LList<ICheckable>> _list = new LSortedList<int, LList<ICheckable>>();
        int _count = 0;

        /// <summary>
        /// A new offset gets its own list on first use, and later items at that offset are added to
        /// it.
        /// </summary>
        public void Add(int offset, ICheckable item)
        {
            if (!_list.ContainsKey(offset))
                _list[offset] = new LList<ICheckable>();
            
            _list[offset].Add(item);
            // Counts items, not offsets: two items added at offset 8 give Count 2 while _list
            // holds one key.
            _count++;
        }

        public IEnumerator<KeyValuePair<int, ICheckable>> GetEnumerator()
        {
            foreach (var kvp in _list)
                foreach (var item in kvp.Value)
                    yield return new KeyValuePair<int, ICheckable>(kvp.Key, item);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count
        {
            get
            {
                return _count;
            }
        }
    }
}
