using System;

namespace Jalvono.MAX.Common.DataModel.Attributes
{
    /// <summary>
    /// Attribute that defines where a review is applicable to, comments or nuggets.
    /// </summary>
    public class ReviewItemTypeAttribute : Attribute
    {
        /// <summary>
        /// Enumeration that identifies the different types of filters available along with their data types.
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// Numeric
            /// </summary>
            Numeric,
            /// <summary>
            /// Date
            /// </summary>
            Date,
            /// <summary>
            /// String
            /// </summary>
            String,
            /// <summary>
            /// Fixed
            /// </summary>
            Fixed,
            /// <summary>
            /// Bool
            /// </summary>
            Bool,
            /// <summary>
            /// Section
            /// </summary>
            Section,
        }

        /// <summary>
        /// Enumeration that identifies the review items a filter applies to.
        /// </summary>
        public enum ReviewItem
        {
            /// <summary>
            /// None
            /// </summary>
            None,
            /// <summary>
            /// Tagging
            /// </summary>
            Tagging,
            /// <summary>
            /// Comment
            /// </summary>
            Comment,
            /// <summary>
            /// Both
            /// </summary>
            Both,
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ReviewItemTypeAttribute()
        { }

        /// <summary>
        /// Constructor with Comment type initialized
        /// </summary>
        /// <param name="reviewItem"></param>
        public ReviewItemTypeAttribute(ReviewItem reviewItem)
        {
            // DataTypeField and IsNetRelatedType stay at their defaults (Numeric and false) with
            // this constructor.
            ReviewItemField = reviewItem;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reviewItem">Review Item that this filter will apply to.</param>
        /// <param name="dataType">Data (or Tagging type) that this Filter will apply to.</param>
        /// <param name="isNetRelatedType">Indicates if this is a net item or tagged item</param>
        public ReviewItemTypeAttribute(ReviewItem reviewItem, DataType dataType, bool isNetRelatedType = false)
        {
            // Full form used when a filter field must state both the review item it applies to and
            // how its value is typed.
            ReviewItemField = reviewItem;
            DataTypeField = dataType;
            IsNetRelatedType = isNetRelatedType;
        }

        /// <summary>
        /// Indicates what types of review item this Review Type will run against.
        /// </summary>
        public ReviewItem ReviewItemField { get; set; }

        /// <summary>
        /// Indicates what type of item we are filtering these types on.
        /// </summary>
        public DataType DataTypeField { get; set; }

        /// <summary>
        /// Indicates if this is a net related type that we want to identify the filters for.
        /// </summary>
        public bool IsNetRelatedType { get; set; }
    }
}
