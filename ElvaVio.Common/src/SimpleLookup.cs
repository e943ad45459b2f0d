using System;
using System.Collections.Generic;

namespace ElvaVio.Common
{
    /// <summary>
    /// A key to value lookup whose indexer returns the default value for a missing key and
    /// adds or replaces on assignment.
    /// </summary>
    /// <typeparam name="TKey">The type of instance's keys.</typeparam>
    /// <typeparam name="TValue">The type of instance's values.</typeparam>
    public class SimpleLookup<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        public int Count
        {
            get { return this.items.Count; }
        }

        public virtual TValue this[TKey key]
        {
            get
            {
                TValue value;
                this.TryGetItem(key, out value);
                return value;
            }

            set
            {
                if (key == null)
                    throw new ArgumentNullException("key");

                this.items[key] = value;
            }
        }

        public virtual void Add(TKey key, TValue value)
        {
            this.items.Add(key, value);
        }

        public virtual bool Remove(TKey key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            return this.items.Remove(key);
        }

        public virtual void Clear()
        {
            this.items.Clear();
        }

        public bool ContainsKey(TKey key)
        {
            return key != null && this.items.ContainsKey(key);
        }

        /// <summary>
        /// Looks the key up; a null key is never found.
        /// </summary>
        protected virtual bool TryGetItem(TKey key, out TValue value)
        {
            if (key == null)
            {
                value = default(TValue);
                return false;
            }

            return this.items.TryGetValue(key, out value);
        }
    }
}
