using System;
using System.Collections.Generic;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extends the <see cref="SimpleLookup{TKey,TValue}"/> class to provide
    /// cached item retrieval.
    /// </summary>
    /// <typeparam name="TKey">The type of instance's keys.</typeparam>
    /// <typeparam name="TValue">The type of instance's values.</typeparam>
    public partial class LazySimpleLookup<TKey, TValue> : SimpleLookup<TKey, TValue>
    {
        /// <summary>
        /// Holds the single most recently read key and value; null means nothing is cached.
        /// </summary>
        private KeyValuePair<TKey, TValue>? cachedItem;

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        /// <param name="key">The key identifying the item.</param>
        /// <returns>The searched item.</returns>
        public override TValue this[TKey key]
        {
            get { return GetValue(key); }
            set
            {
                // The base assignment runs first, so if it throws, the cache is left unchanged.
                base[key] = value;

                // The cache is refreshed only when the key is already cached, so it never holds a
                // stale value for that key. Other keys do not replace the cached entry on write.
                if (MatchesCachedItem(key))
                    cachedItem = new KeyValuePair<TKey, TValue>(key, value);
            }
        }

        /// <summary>
        /// Gets the element with the specified key.
        /// </summary>
        /// <param name="key">The key identifying the item.</param>
        /// <returns>If the element is already a loaded one, it just returns it.
        /// Otherwise, it calls the TryGetItem method to load a new item.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is <see langword="null"/>.
        /// </exception>
        public TValue GetValue(TKey key)
        {
            return GetValue(key, false);
        }

        /// <summary>
        /// Forces the retrieval of the specified item.
        /// </summary>
        /// <param name="key">The key identifying the item.</param>
        /// <param name="forceGet">
        /// <see langword="true" /> to force item retrieval regardless
        /// the requested value is the same as most recently requested item; otherwise,
        /// <see langword="false" />.
        /// </param>
        /// <returns>The result item.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is <see langword="null"/>.
        /// </exception>
        public TValue GetValue(TKey key, bool forceGet)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // A cache hit skips TryGetItem altogether, so forceGet is the only way to re-read a
            // cached key.
            if (!forceGet && MatchesCachedItem(key))
                return cachedItem.Value.Value;

            TValue value;
            // A failed lookup keeps the previous cache and returns default(TValue) without
            // throwing.
            if (TryGetItem(key, out value))
                cachedItem = new KeyValuePair<TKey, TValue>(key, value);

            return value;
        }

        /// <summary>
        /// Adds an item to the instance.
        /// </summary>
        /// <param name="key">The key to retrieve an item of the instance.</param>
        /// <param name="value">The item to add to the instance.</param>
        /// <exception cref='ArgumentNullException'>
        /// <paramref name='key' /> is <see langword='null' />.
        /// </exception>
        public override void Add(TKey key, TValue value)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // Adding never touches the cache, because a key that was just added can't be cached
            // unless it had been read before.
            base.Add(key, value);
        }

        /// <summary>
        /// Removes an item from the instance.
        /// </summary>
        /// <param name="key">The key to retrieve an item of the instance.</param>
        /// <returns>
        /// <see langword="true" /> if the item is removed successfully; 
        /// otherwise, <see langword="false" />.
        /// </returns>
        public override bool Remove(TKey key)
        {
            // A failed base removal leaves the cache alone, since it can't hold that key.
            if (!base.Remove(key))
                return false;

            // The entry is dropped only when the removed key is the cached one, so reads of other
            // keys keep their cache.
            if (MatchesCachedItem(key))
                InvalidateCache();

            return true;
        }

        /// <summary>
        /// Removes all items from the instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            // The cache is cleared after the base Clear, so a read can't return a value whose
            // entry is gone.
            InvalidateCache();
        }

        private void InvalidateCache()
        {
            cachedItem = null;
        }
    }
}
