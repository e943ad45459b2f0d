namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Specifies the type of association of the string with the executable.
    /// </summary>
    public enum AssociationString
    {
        /// <summary>
        /// Associate with the action.
        /// </summary>
        Action = 1,

        /// <summary>
        /// Associate with the executable.
        /// </summary>
        Executable = 2
    }
}
