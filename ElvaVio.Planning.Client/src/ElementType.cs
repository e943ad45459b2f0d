using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Enumerates the types of elements whose values can be requested in planning sheets and reports.
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// No element type. Can't be returned by data service operations.
        /// </summary>
        None,

        /// <summary>
        /// Represents the <see cref="IAccount"/> type.
        /// </summary>
        Account,

        /// <summary>
        /// Represents the <see cref="IAccountAttribute"/> type.
        /// </summary>
        AccountAttribute,

        /// <summary>
        /// Represents the <see cref="ICurrency"/> type.
        /// </summary>
        Currency,

        /// <summary>
        /// Represents the <see cref="IDimension"/> type.
        /// </summary>
        Dimension,

        /// <summary>
        /// Represents the <see cref="IDimensionAttribute"/> type.
        /// </summary>
        DimensionAttribute,

        /// <summary>
        /// Represents the <see cref="ILevel"/> type.
        /// </summary>
        Level,

        /// <summary>
        /// Represents the <see cref="ILevelAttribute"/> type.
        /// </summary>
        LevelAttribute,

        /// <summary>
        /// Represents the <see cref="ITime"/> type.
        /// </summary>
        Time,

        /// <summary>
        /// Represents the <see cref="IVersion"/> type.
        /// </summary>
        Version,

        /// <summary>
        /// A time member of a response coordinate (a period or a computed time element).
        /// </summary>
        CalendarPeriod
    }
}
