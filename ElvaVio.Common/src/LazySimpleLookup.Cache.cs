using System.Collections.Generic;

namespace ElvaVio.Common
{
    public partial class LazySimpleLookup<TKey, TValue>
    {
        /// <summary>
        /// Whether the most recently read item has the given key.
        /// </summary>
        protected bool MatchesCachedItem(TKey key)
        {
            return this.cachedItem.HasValue && EqualityComparer<TKey>.Default.Equals(this.cachedItem.Value.Key, key);
        }
    }
}
