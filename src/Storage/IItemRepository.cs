using System.Collections.Generic;

namespace Sollavo.Etl.Storage
{
    /// <summary>
    /// Items stored by key.
    /// </summary>
    public interface IItemRepository<TKey, TValue>
    {
        IEnumerable<TKey> Keys { get; }

        TValue this[TKey key] { get; }

        void Add(TKey key, TValue value);
    }
}
