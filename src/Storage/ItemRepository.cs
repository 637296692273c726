using System.Collections.Generic;

namespace Sollavo.Etl.Storage
{
    /// <summary>
    /// Items stored by key in memory; adding a key twice throws.
    /// </summary>
    public class ItemRepository<TKey, TValue> : IItemRepository<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public IEnumerable<TKey> Keys
        {
            get { return _items.Keys; }
        }

        public TValue this[TKey key]
        {
            get { return _items[key]; }
        }

        public void Add(TKey key, TValue value)
        {
            _items.Add(key, value);
        }
    }
}
