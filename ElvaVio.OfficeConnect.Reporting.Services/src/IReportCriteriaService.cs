using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Report criteria service provides methods for fetching the criteria and updating the view model with changed report criteria.</summary>
    public interface IReportCriteriaService
    {
        /// <summary>Occurs when property changed in any of the Element Tree Item.</summary>
        event EventHandler<PropertyChangedEventArgs> TreeItemPropertyChanged;

        /// <summary>Determines whether criteria element is enabled.</summary>
        bool IsCriteriaEnabled { get; }

        /// <summary>Gets the report criteria.</summary>
        ReportCriteria Criteria { get; }

        /// <summary>
        /// Loads the Element Tree.
        /// </summary>
        ObservableCollection<TreeItem> GetElementsTree();

        /// <summary>Loads the Element Tree with the option to include or not include the parent types.</summary>
        ObservableCollection<TreeItem> GetElementsTree(bool includeParentTypes);

        /// <summary>Adds the enables state indicator in the criteria for the specified elements.</summary>
        /// <param name="elements">The elements.</param>
        /// <param name="enabled">The enabled state.</param>
        void EnableElements(IEnumerable<ReportElementIdentity> elements, bool enabled);

        /// <summary>
        /// Adds the remove elements list in the criteria.
        /// </summary>
        /// <param name="addElements">The elements to be added to remove list.</param>
        /// <param name="removeElements">The elements to be removed from remove list.</param>
        void AddRemoveElements(IEnumerable<ReportElementIdentity> addElements, IEnumerable<ReportElementIdentity> removeElements);

        /// <summary>Sets the criteria enabled.</summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        void SetCriteriaEnabled(bool enabled);
    }
}
