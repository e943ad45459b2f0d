namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Holds the XML element names used for criteria.
    /// </summary>
    internal static class XmlObjectNames
    {
        #region criteria

        /// <summary>
        /// The element is the outermost element of the criteria xml object.
        /// </summary>
        public const string CriteriaElementName = "criteria";

        #endregion
    }
}
