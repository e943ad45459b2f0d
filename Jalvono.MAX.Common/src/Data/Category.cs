/*
 * A named category identified by a CategoryKey; sorting and collection lookups go through that
 * key, which orders by AauId and then by CategoryId.
 */
using System;
using System.Text;
using ElvaVio.Reporting.Common;
using Jalvono.MAX.Common.Data.Interfaces;

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public class Category : ICollectableDataObject, IComparable
    {
        #region TimeBucketCode enum

        /// <summary>
        /// Values are spaced in steps of ten; Undefined (0) is the value an unset field holds.
        /// </summary>
        public enum TimeBucketCode
        {
            Undefined = 0,
            Hourly = 10,
            Daily = 20,
            Weekly = 30,
            Monthly = 40,
            Quarterly = 50,
            SemiAnnual = 60,
            Yearly = 70
        }

        #endregion

        #region ICollectableDataObject member
        public object CollectionKey => myCategoryKey;
        #endregion

        private CategoryKey myCategoryKey = CategoryKey.Empty;
        public CategoryKey MyCategoryKey => myCategoryKey;

        private string name = string.Empty;

        public string Name
        {
            get => name;
            set => name = value;
        }

        #region ToString

        /// <summary>
        /// Renders the AAU id and the name, e.g. AauId 3 with Name "Sales" gives "AAU 3:Sales".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder
                .Append("AAU ").Append(myCategoryKey.AauId)
                .Append(":").Append(Name);
            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// Orders categories only by their keys, so two categories with equal keys sort together
        /// whatever their names.
        /// </summary>
        public int CompareTo(object obj)
        {
            return MyCategoryKey.CompareTo((obj as Category).MyCategoryKey);
        }
    }
}
