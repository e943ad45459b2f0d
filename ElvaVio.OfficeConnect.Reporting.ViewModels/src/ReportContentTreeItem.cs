using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// A node of the review (selection definition) tree: an element, label, suppression or folder
    /// of the selected cell's report content, with what may be done with it.
    /// </summary>
    public class ReportContentTreeItem : TreeItem
    {
        public ReportContentTreeItem(string name)
            : base(name, null)
        {
        }

        public ReportContentTreeItem(string name, object value, TreeItem parent)
            : base(name, value, parent)
        {
        }

        public ReportSection Section { get; set; }

        public ContentType ContentType { get; set; }

        public ItemType ItemType { get; set; }

        public string ItemTypeDescription { get; set; }

        public bool CanDelete { get; set; }

        public bool CanFind { get; set; }

        public bool CanView { get; set; }

        public bool IsInjected { get; set; }

        public bool IsRelativeTime { get; set; }

        public bool IsAbsoluteTime { get; set; }
    }
}
