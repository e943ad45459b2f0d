namespace Jalvono.MAX.Common.Data.Interfaces
{
    /// <summary>
    /// Defines information for MAX object types
    /// </summary>
    public interface IObjectInfoOwner
    {
        /// <summary>
        /// The object's nugget information.
        /// </summary>
        NuggetInfo MyNuggetInfo { get; set; }
    }
}
