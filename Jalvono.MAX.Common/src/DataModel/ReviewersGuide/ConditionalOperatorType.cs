namespace Jalvono.MAX.Common.DataModel.ReviewersGuide
{
    /// <summary>
    /// A flag indicating the type of comparison to be 
    /// made when filtering query results using multiple
    /// <see cref="Jalvono.MAX.Common.XBRL.QueryFilter"/> objects.
    /// </summary>
    public enum ConditionalOperatorType
    {
        /// <summary>
        /// Decides how multiple QueryFilter results combine: And needs all of them to match, Or
        /// needs at least one.
        /// </summary>
        And,
        Or,
        None
    }
}
