namespace Jalvono.MAX.Common.DataModel
{
    ///<summary>
    /// PredefinedFilterType
    /// Lists the preconfigured filter parameters that the Host Interoperability SDK supports.
    /// </summary>
    public enum PredefinedFilterType
    {
        /// <summary>
        /// Values start at 4, so zero is not a defined member.
        /// </summary>
        LinkedAll = 4,

        LinkedNarrative = 5,

        LinkedTable = 6,
        NoLink = 7,
        WrongLink = 8,
        WrongLinkType = 9,
    }
}
