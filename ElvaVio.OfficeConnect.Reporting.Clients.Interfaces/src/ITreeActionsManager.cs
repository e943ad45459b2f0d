/*
 * Declares actions on tree items: each Apply variant is paired with a Can query over the same
 * items, and drag and drop runs as a begin call followed by a drop or a cancel.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ITreeActionsManager
    {
        void Apply(IEnumerable<ITreeItem> items);

        bool CanApply(IEnumerable<ITreeItem> items);

        void ApplySiblingsAsGroup(IEnumerable<ITreeItem> items);

        bool CanApplySiblingsAsGroup(IEnumerable<ITreeItem> items);

        void ApplyImmediateDescendantsAsGroup(IEnumerable<ITreeItem> items);

        bool CanApplyImmediateDescendantsAsGroup(IEnumerable<ITreeItem> items);

        bool CanFind { get; }

        /// <summary>
        /// Only this call receives the dragged items, since OnDragDrop and CancelDragDrop take no
        /// arguments.
        /// </summary>
        void OnBeginDragDrop(IEnumerable<ITreeItem> items);

        void OnDragDrop();

        void CancelDragDrop();

        void Find(IEnumerable<ITreeItem> itemsToFind);
    }
}
