/*
 * Defines the shared data-model enumerations: region kinds, progression states, fields shown for a
 * reviewed item, and fields a review query can filter on. Each Description attribute attaches
 * display text that can be read by reflection without changing the member's value. Each
 * ReviewItemType attribute tags a filter field with an item kind and a data type from
 * ReviewItemTypeAttribute.
 */
using System;
using System.ComponentModel;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.DataModel.Attributes;

namespace Jalvono.MAX.Common.DataModel
{
    #region Enums

    #region RegionType
    /// <summary>
    /// Members take implicit values in declaration order (None 0, Range 1, Noteblock 2), so
    /// inserting or reordering members renumbers every later one.
    /// </summary>
    public enum RegionType
    {
        None,
        Range,
        Noteblock
    }
    #endregion

    #region ProgressionStatus
    /// <summary>
    /// The Description text adds the spaces the member names lack; code that matches by description
    /// must use that text, for example "Content In Progress" rather than "ContentInProgress".
    /// </summary>
    public enum ProgressionStatus
    {
        [Description("None")]
        None,
        [Description("Complete")]
        Complete,
        [Description("Content Complete")]
        ContentComplete,
        [Description("Content In Progress")]
        ContentInProgress,
        [Description("Content Pending")]
        ContentPending,
        /// <summary>
        /// The XBRL members mirror the Content members: complete, in progress and pending.
        /// </summary>
        [Description("XBRL Complete")]
        XBRLComplete,
        [Description("XBRL In Progress")]
        XBRLInProgress,
        [Description("XBRL Pending")]
        XBRLPending,
    }
    #endregion

    #region ReviewDetailField
    /// <summary>
    /// These fields are numbered independently of ReviewFilterField even where names match:
    /// BalanceType is 8 here but 2 there, so converting between the two enums by numeric value
    /// picks the wrong field.
    /// </summary>
    public enum ReviewDetailField
    {
        [Description("Dimension/Member")]
        DimensionMember,
        [Description("Definition - Dimension Member")]
        DimensionMemberDefinition,
        [Description("Definition - Axis")]
        AxisDefinition,
        [Description("Period Type")]
        PeriodType,
        [Description("Reverse sign")]
        ReverseSign,
        [Description("Calendar")]
        Calendar,
        [Description("Element ID")]
        ElementId,
        [Description("Data type")]
        DataType,
        [Description("Balance type")]
        BalanceType,
        [Description("Extended")]
        Extended,
        [Description("Axis")]
        Axis,
        [Description("Definition - Element")]
        Definition,
        [Description("Preferred label role")]
        PreferredLabelRole,
        [Description("Numeric units")]
        NumericUnits,
        [Description("Label")]
        ElementLabel,
        [Description("Domain")]
        Domain,
        [Description("References")]
        References,
        [Description("% of all SEC filers")]
        SECStats,
        [Description("% of all filers in selected SIC")]
        SICStats,
        [Description("Calculated weight")]
        CalculationWeight,
        [Description("Instance document balance type")]
        DocumentBalanceType,
        [Description("Instance document value ")]
        DocumentValue,
        [Description("Formatted instance document value ")]
        FormattedDocumentValue
    }
    #endregion
    #region ReviewFilterType
    /// <summary>
    /// A flag indicating the type of query filter to be applied
    /// </summary>
    public enum ReviewFilterField
    {
        /// <summary>
        /// Empty carries the Tagging kind but, unlike every other member, no data type argument.
        /// </summary>
        [Description("")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging)]
        Empty,
        /// <summary>
        /// Four members use the Bool data type: Approved, ReverseSign, Reviewed and IsTextBlock.
        /// </summary>
        [Description("Approved")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Bool)]
        Approved,
        [Description("Balance Type")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed)]
        BalanceType,
        /// <summary>
        /// Seven members are marked Comment: CommentSource, Reviewed, CommentRound, CommentType,
        /// Author, CommentDateAfter and CommentDateBefore. Worksheet and Section are marked Both,
        /// and the other twenty are Tagging.
        /// </summary>
        [Description("Comment Source")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Fixed)]
        CommentSource,
        /// <summary>
        /// The third attribute argument is true here and on eleven other members, running from
        /// ElementAttribute to InstanceDocumentValue, and is left out everywhere else.
        /// </summary>
        [Description("Dimension/Member")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String, true)]
        Dimension,
        [Description("Element Attribute")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, true)]
        ElementAttribute,
        [Description("Element ID")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String, true)]
        ElementId,
        [Description("Label")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String)]
        Label,
        [Description("Standard Label")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String)]
        StandardLabel,
        [Description("Period Type")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, true)]
        PeriodType,
        [Description("Preferred Label Role")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String)]
        LabelRole,
        [Description("Reverse Sign")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Bool)]
        ReverseSign,
        [Description("Reviewed")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Bool)]
        Reviewed,
        /// <summary>
        /// Only CommentRound and InstanceDocumentValue use the Numeric data type.
        /// </summary>
        [Description("Round")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Numeric)]
        CommentRound,
        [Description("Comment Type")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Fixed)]
        CommentType,
        [Description("User")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.String)]
        Author,
        [Description("Worksheet")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Both, ReviewItemTypeAttribute.DataType.String, true)]
        Worksheet,
        /// <summary>
        /// Section is the only member that uses the Section data type.
        /// </summary>
        [Description("Section")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Both, ReviewItemTypeAttribute.DataType.Section, true)]
        Section,
        [Description("Data Type (Item Type)")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, true)]
        DataType,
        [Description("Unit Type")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, true)]
        UnitType,
        [Description("Precision")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, true)]
        Precision,
        [Description("Scale")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, true)]
        Scale,
        [Description("Calendar")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed)]
        Calendar,
        [Description("Instance Document Balance Type")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Fixed, true)]
        InstanceDocumentBalanceType,
        [Description("Instance Document Value (Numeric)")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Numeric, true)]
        InstanceDocumentValue,
        [Description("Is Text Block")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.Bool)]
        IsTextBlock,
        [Description("Report Name")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Tagging, ReviewItemTypeAttribute.DataType.String)]
        ReportName,
        /// <summary>
        /// This field and CommentDateBefore are the only members that use the Date data type.
        /// </summary>
        [Description("Comment Date After")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Date)]
        CommentDateAfter,
        [Description("Comment Date Before")]
        [ReviewItemType(ReviewItemTypeAttribute.ReviewItem.Comment, ReviewItemTypeAttribute.DataType.Date)]
        CommentDateBefore,
    }
    #endregion
    #endregion
}
