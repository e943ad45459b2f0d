using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Metadata associated with an ExtendedTreeItem (in the Office.Common project), 
    /// which is in turn used to display items in an ElementTree dialog.
    /// </summary>
    public class EntityIdentityTreeItem : ExtendedTreeItem<EntityIdentity, EntityIdentityTreeItem>
    {
        /// <summary>
        /// Returns null when this item carries no value, for example a grouping node.
        /// </summary>
        public ReportElementNode GetElementNode(ReportElementResult elementResult)
        {
            if (elementResult == null)
            {
                throw new ArgumentNullException(nameof(elementResult));
            }

            if (Value != null)
            {
                return elementResult.GetElementNode(Value);
            }

            return null;
        }

        public EntityIdentityTreeItem(string name, int id, EntityIdentity value)
            : base(name, id, value)
        {
            SetSelectable(value);
        }

        public EntityIdentityTreeItem(string name, int id, EntityIdentityTreeItem parent, EntityIdentity value)
            : base(name, id, parent, value)
        {
            SetSelectable(value);
        }

        /// <summary>
        /// Only ReportElementIdentity values become selectable; other items keep the base class
        /// default.
        /// </summary>
        private void SetSelectable(EntityIdentity value)
        {
            // With the current logic you can only select ReportElementIdentities
            if (value is ReportElementIdentity)
            {
                Selectable = true;
            }
        }
    }
}
