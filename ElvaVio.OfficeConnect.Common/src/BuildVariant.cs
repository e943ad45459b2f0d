namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Defines the build variant of the product.
    /// </summary>
    public enum BuildVariant
    {
        /// <summary>
        /// Default is used to denote none.
        /// </summary>
        None,

        /// <summary>
        /// Used to denote a beta build.
        /// </summary>
        Beta,

        /// <summary>
        /// Used to denote a preview build.
        /// </summary>
        Preview,

        /// <summary>
        /// Used to denote a mobile build.
        /// </summary>
        Mobile
    };
}
