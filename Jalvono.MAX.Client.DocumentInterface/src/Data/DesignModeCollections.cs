/*
 * Keeps DesignDisplayBase items in a list held in sorted order, so lookups, inserts and removals
 * all use binary search. Ordering and matching come from DesignDisplayBase.CompareTo, which
 * compares cell addresses only, so an item with the same address as a stored one replaces it and
 * one item is kept per address. The list stays sorted because the only insert goes to the index
 * BinarySearch reports.
 */
using System;
using System.Collections.Generic;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    [Serializable]
    public class DesignModeCollections<GenericType> where GenericType : DesignDisplayBase
    {
        private List<GenericType> sortedDesignItemList = new List<GenericType>();

        public DesignModeCollections()
        {
        }

        public int Count
        {
            get { return sortedDesignItemList.Count; }
        }

        public void AddOrUpdateDesignModeItem(GenericType item)
        {
            AddOrUpdateDesignModeItem(sortedDesignItemList, item);
        }

        public bool TryRemoveDesignModeItem(GenericType searchItem, out GenericType existingItem)
        {
            return TryRemoveDesignModeItem(sortedDesignItemList, searchItem, out existingItem);
        }

        public bool TryGetDesignModeItem(GenericType searchItem, out GenericType foundItem)
        {
            foundItem = null;
            int itemIndex = sortedDesignItemList.BinarySearch(searchItem);
            if (itemIndex >= 0)
                foundItem = sortedDesignItemList[itemIndex];
            return (foundItem != null);
        }

        public GenericType[] GetAllDesignModeItems()
        {
            return sortedDesignItemList.ToArray();
        }

        private void AddOrUpdateDesignModeItem(List<GenericType> resultList, GenericType item)
        {
            int foundIndex = resultList.BinarySearch(item);
            if (foundIndex < 0)
            {
                // A negative result is the bitwise complement of the first larger element's index,
                // so ~foundIndex is where the item goes to keep order; e.g. -3 gives index 2.
                int insertIndex = ~foundIndex;
                resultList.Insert(insertIndex, item);
            }
            else // Found it, so need to replace
            {
                resultList[foundIndex] = item;
            }
        }

        /// <summary>
        /// If there is a match, removes the match and returns the first one.
        /// </summary>
        private bool TryRemoveDesignModeItem(List<GenericType> resultList, GenericType item, out GenericType existingItem)
        {
            existingItem = null;
            int findIndex = resultList.BinarySearch(item);
            if (findIndex >= 0)
            {
                // The stored item is handed back, which may be a different instance from
                // searchItem that only shares its cell address.
                existingItem = resultList[findIndex];
                resultList.RemoveAt(findIndex);
                return true;
            }

            return false;
        }
    }
}
