using ElvaVio.Reporting.DataAdapter;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Information about <see cref="ReportElementIdentity" /> in the context of applying report elements to the sheet.
    /// </summary>
    [DebuggerDisplay("{Identity.ElementType.Name}.{Name}")]
    public class EntityIdentityInfo
    {
        /// <summary>
        /// Gets or sets the identity corresponding to the entity.
        /// </summary>
        public ReportElementIdentity Identity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether identity represents a group.
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether identity has the ability to be part of a group.
        /// </summary>
        public bool CanGroup { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether or not the identity prevents multple instances per coordinate.
        /// </summary>
        public bool PreventMultiplePerCoordinate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this identity is selectable. Currently only time selections are considered not selectable.
        /// </summary>
        public bool IsSelectable { get; set; }

        /// <summary>
        /// Gets or sets the name of the element.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets a value indicating whether the element is applicable to be used as a group element,a dd this property does not 
        /// represent a <see cref="IsGroup"/>. When added to a group, this property returns false.
        /// </summary>
        public bool IsApplicableAsGroupElement => IsSelectable && !IsGroup && CanGroup;
    }
}
