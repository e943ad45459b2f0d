using System;
using System.Reflection;
using Jalvono.MAX.Common.DataModel.Attributes;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Common.DataModel
{
    /// <summary>
    /// Filter Parameter used in conjunction with our review filters.
    /// </summary>
    /// <typeparam name="TEnum">This is an enum type that identifies how we have to filter all reviews</typeparam>
    [Serializable]
    public class FilterParameter<TEnum> : ICloneable
    {
        /// <summary>
        /// Cached once per closed generic type so each lookup avoids repeating typeof.
        /// </summary>
        private static readonly Type _reviewItemFieldType = typeof(ReviewItemTypeAttribute);

        #region Properties

        /// <summary>
        /// Identifier for the field (tagging type) to filter against.
        /// </summary>
        public TEnum FieldName { get; set; }

        /// <summary>
        /// string value to filter against.
        /// </summary>
        public string FieldValue { get; set; }

        /// <summary>
        /// Group (tagging) Id, so we can identify which group (tag) we should be running the filter against.
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// Operator to determine which mechanism we should use to filter the fields on.
        /// </summary>
        public FilterOperatorType Operator { get; set; }

        /// <summary>
        /// Conditional Operator to determine which mechanism we should use to conditionally handle filter conditions.
        /// </summary>
        public ConditionalOperatorType ConditionalOperator { get; set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public FilterParameter()
        {
            // Generic constraints cannot require an enum in this language version, so the check
            // runs at construction and fails for any other TEnum.
            if (!typeof(TEnum).IsEnum)
            {
                throw new NotSupportedException("The Generic Class FilterParameter<TEnum> requires that TEnum is an Enum type");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="groupId">identity of the group that we're filtering on (so we can get access to the attributes)</param>
        /// <param name="conditionalOperator">the conditional operator to use when selecting items with this filter parameter</param>
        /// <param name="fieldName">Enumeration that identifies the filter category that we're filtering on</param>
        /// <param name="operatorType">Operator used when filtering the groups</param>
        /// <param name="value">value to filter against</param>
        public FilterParameter(Guid groupId, ConditionalOperatorType conditionalOperator, TEnum fieldName, FilterOperatorType operatorType, string value)
        {
            // Same enum guard as the default constructor, since this overload does not chain to
            // it.
            if (!typeof(TEnum).IsEnum)
            {
                throw new NotSupportedException(
                    "The Generic Class FilterParameter<TEnum> requires that TEnum is an Enum type");
            }

            GroupId = groupId;
            ConditionalOperator = conditionalOperator;
            FieldName = fieldName;
            Operator = operatorType;
            FieldValue = value;
        }

        /// <summary>
        /// Gets the Attribute information for this field name,
        /// so we can determine if it is comment or nugget related
        /// </summary>
        /// <returns></returns>
        public ReviewItemTypeAttribute GetReviewItemAttribute()
        {
            ReviewItemTypeAttribute reviewItemType = null;
            // Looks up the enum member by its name; a value with no named member (for example a
            // cast integer or a combined flag) gives a null field, which the next call does not
            // accept.
            FieldInfo fieldInfo = this.FieldName.GetType().GetField(this.FieldName.ToString());
            // Null when the enum member carries no ReviewItemTypeAttribute, so callers must handle
            // a missing attribute.
            reviewItemType = Attribute.GetCustomAttribute(fieldInfo, _reviewItemFieldType) as ReviewItemTypeAttribute;
            return reviewItemType;
        }
        
        /// <summary>
        /// Clone method.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Uses the default constructor, which repeats the enum check; every member is a value
            // or an immutable string, so this member-wise copy is independent of the source.
            FilterParameter<TEnum> clone = new FilterParameter<TEnum>();
            clone.ConditionalOperator = this.ConditionalOperator;
            clone.FieldName = this.FieldName;
            clone.FieldValue = this.FieldValue;
            clone.GroupId = this.GroupId;
            clone.Operator = this.Operator;
            return clone;
        }
    }
}
