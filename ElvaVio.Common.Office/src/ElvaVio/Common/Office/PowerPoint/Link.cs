namespace ElvaVio.Common.Office.PowerPoint
{
    /// <summary>
    /// Definition of a PowerPoint link used in Microsoft Office engine. Each instance of this class contains a custom
    /// link source type and the native PowerPoint LinkFormat type.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Gets the link format.
        /// </summary>
        public Microsoft.Office.Interop.PowerPoint.LinkFormat LinkFormat { get; private set; }

        /// <summary>
        /// Gets the source of the link.
        /// </summary>
        public LinkSource Source { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a link is refreshed.
        /// </summary>
        /// <value><c>true</c> if the link has been refreshed; otherwise, <c>false</c>.</value>
        public bool Refreshed { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Link"/> class.
        /// </summary>
        /// <param name="linkFormat">Link's format.</param>
        /// <param name="source">Source of the link.</param>
        public Link(Microsoft.Office.Interop.PowerPoint.LinkFormat linkFormat, LinkSource source) : this(source)
        {
            // The chained constructor sets Source first. A null linkFormat is accepted here.
            LinkFormat = linkFormat;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Link"/> class.
        /// </summary>
        /// <param name="source">Source of the link.</param>
        public Link(LinkSource source)
        {
            // A link built with only a source has a null LinkFormat. RefreshableLinks filters such
            // links out, so they are never updated.
            Source = source;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>Link's <see cref="string" /> representation.</returns>
        public override string ToString()
        {
            // Prints the source only, so two links to the same source print alike.
            return Source.ToString();
        }
    }
}
