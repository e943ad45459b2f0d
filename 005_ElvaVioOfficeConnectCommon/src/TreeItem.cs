using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Indeterminate marks a group whose children are only partly on, so it is never a plain on or
    /// off.
    /// </summary>
    public enum ToggleState
    {
        Off,
        On,
        Indeterminate
    }

    /// <summary>
    /// Equality goes through IEquatable, so lookups in Children and the containers use that rather
    /// than reference identity.
    /// </summary>
    public interface ITreeItem : IEquatable<ITreeItem>
    {
        string Name { get; set; }
        string Description { get; set; }
        int Id { get; set; }
        int ParentId { get; set; }
        bool AllowOnlySingleSelection { get; set; }
        bool Selectable { get; set; }
        bool SelectableGroup { get; set; }
        bool Expanded { get; set; }
        ToggleState ToggleState { get; set; }
        bool Selected { get; set; }
        /// <summary>
        /// Children has only a getter, so callers change its contents and never replace the list.
        /// </summary>
        Collection<ITreeItem> Children { get; }
        ITreeItem Parent { get; set; }
    }
}
