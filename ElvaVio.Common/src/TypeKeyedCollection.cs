using System;
using System.Collections.ObjectModel;

namespace ElvaVio.Common
{
    /// <summary>
    /// A collection that holds at most one item of each run-time type, keyed by that type.
    /// </summary>
    [Serializable]
    public class TypeKeyedCollection<T> : KeyedCollection<Type, T>
    {
        /// <summary>
        /// Returns the item whose type is <paramref name="type"/>, or the default value when
        /// there is none.
        /// </summary>
        public T GetValue(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (this.Dictionary != null)
            {
                T item;
                return this.Dictionary.TryGetValue(type, out item) ? item : default(T);
            }

            foreach (var item in this.Items)
            {
                if (this.GetKeyForItem(item) == type)
                    return item;
            }

            return default(T);
        }

        protected override Type GetKeyForItem(T item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            return item.GetType();
        }
    }
}
