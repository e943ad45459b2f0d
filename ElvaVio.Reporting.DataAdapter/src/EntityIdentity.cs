using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Provides the base class for data dimension element identifiers.
    /// </summary>
    /// <remarks>
    /// Provides the fundamental methods to uniquely identify entities of calendar, assumption, and table types.
    /// </remarks>
    public abstract class EntityIdentity : ElvaVio.Common.Identity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityIdentity"/> class.
        /// </summary>
        protected EntityIdentity()
        {
        }
    }
}
