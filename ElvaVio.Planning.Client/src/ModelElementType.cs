namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines model element types available.
    /// </summary>
    public enum ModelElementType
    {
        /// <summary>
        /// Indicates enum not set.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates an account type.
        /// </summary>
        Account,

        /// <summary>
        /// Indicates an attribute type.
        /// </summary>
        Attribute,

        /// <summary>
        /// Indicates an currency type.
        /// </summary>
        Currency,

        /// <summary>
        /// Indicates an dimension type.
        /// </summary>
        Dimension,

        /// <summary>
        /// Indicates an level type.
        /// </summary>
        Level,

        /// <summary>
        /// Indicates an time type.
        /// </summary>
        Time,

        /// <summary>
        /// Indicates an user type.
        /// </summary>
        User,

        /// <summary>
        /// Indicates an version type.
        /// </summary>
        Version
    }
}
