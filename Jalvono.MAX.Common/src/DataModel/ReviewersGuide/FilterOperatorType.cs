using System.ComponentModel;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide
{
    /// <summary>
    /// A flag indicating the type of comparison to be
    /// made when filtering query results using a <see cref="Jalvono.MAX.Common.XBRL.QueryFilter"/> object.
    /// </summary>
    public enum FilterOperatorType
    {
        /// <summary>
        /// The Description is the operator text shown to the user, not the member name.
        /// </summary>
        [Description("=")]
        Equals,

        [Description(">")]
        GreaterThan,

        [Description(">=")]
        GreaterThanOrEqual,

        [Description("<")]
        LessThan,
        
        [Description("<=")]
        LessThanOrEqual,
        
        [Description("<>")]
        NotEqual,
        
        [Description("Contains")]
        Contains,
        
        /// <summary>
        /// Except is listed as its own operator next to NotEqual, so each kind is selected
        /// separately.
        /// </summary>
        [Description("Except")]
        Except,

        [Description("EndsWith")]
        EndsWith,

        /// <summary>
        /// This member has its own description, distinct from EndsWith, so lookups by description
        /// can tell the two apart.
        /// </summary>
        [Description("NotEndsWith")]
        NotEndsWith,

        [Description("StartsWith")]
        StartsWith
    }
}
