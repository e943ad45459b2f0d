namespace ElvaVio.Common
{
    /// <summary>
    /// A tag that identifies what an object (for example a criteria or a message) refers to.
    /// </summary>
    public interface IObjectTag
    {
        /// <summary>
        /// Gets whether this tag can be combined with another one.
        /// </summary>
        bool CanBeCombined { get; }

        /// <summary>
        /// Combines this tag with another; returns this tag when they can't be combined.
        /// </summary>
        IObjectTag Combine(IObjectTag tag);
    }
}
