using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The filters (sheet or workbook criteria) tab: the filter elements as a tree whose check
    /// boxes enable or disable each element, the switch for the whole criteria, and the element
    /// selection that adds and removes filter elements.
    /// </summary>
    public class ReportFiltersViewModel : INotifyPropertyChanged
    {
        private readonly IReportCriteriaService criteriaService;
        private readonly IElementSelectionClient elementSelectionClient;
        private readonly Dictionary<ReportElementIdentity, bool> pendingChanges = new Dictionary<ReportElementIdentity, bool>();
        private ObservableCollection<TreeItem> filtersTree = new ObservableCollection<TreeItem>();
        private bool isGroupActionRunning;

        public ReportFiltersViewModel(IReportCriteriaService criteriaService, IElementSelectionClient elementSelectionClient)
        {
            this.criteriaService = criteriaService ?? throw new ArgumentNullException(nameof(criteriaService));
            this.elementSelectionClient = elementSelectionClient ?? throw new ArgumentNullException(nameof(elementSelectionClient));
            // Check-box changes in the criteria tree reach this view model through this
            // subscription for as long as the service holds it.
            this.criteriaService.TreeItemPropertyChanged += this.CriteriaServiceTreeItemPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<TreeItem> FiltersTree
        {
            get => this.filtersTree;
            private set
            {
                this.filtersTree = value;
                this.OnPropertyChanged();
            }
        }

        public bool AreFiltersEnabled
        {
            get => this.criteriaService.IsCriteriaEnabled;
            set
            {
                // The criteria are set and the change raised only for a real change.
                if (value != this.criteriaService.IsCriteriaEnabled)
                {
                    this.criteriaService.SetCriteriaEnabled(value);
                    this.OnPropertyChanged();
                }
            }
        }

        public void Reload()
        {
            this.FiltersTree = this.criteriaService.GetElementsTree();
            // Reloading may change the criteria's enabled state, so the view re-reads it.
            this.OnPropertyChanged(nameof(this.AreFiltersEnabled));
        }

        /// <summary>
        /// Lets the user pick the filter elements; the accepted additions and removals go to the
        /// criteria.
        /// </summary>
        public void ShowFilterSelection()
        {
            var result = this.elementSelectionClient.ShowElementSelection(this.criteriaService.Criteria);
            // A null or declined result leaves the criteria unchanged.
            if (result == null || !result.Accepted)
            {
                return;
            }

            this.criteriaService.AddRemoveElements(
                result.AddedElements ?? Enumerable.Empty<ReportElementIdentity>(),
                result.RemovedElements ?? Enumerable.Empty<ReportElementIdentity>());
            this.Reload();
        }

        /// <summary>
        /// While the tree checks or unchecks many items at once, the changes are collected and
        /// passed on together when the action completes.
        /// </summary>
        public void HandleGroupActionStarted()
        {
            this.isGroupActionRunning = true;
        }

        public void HandleGroupActionCompleted()
        {
            this.isGroupActionRunning = false;
            // Copied and cleared before any EnableElements call, so the dictionary is never
            // enumerated while the service runs.
            var changes = this.pendingChanges.ToList();
            this.pendingChanges.Clear();

            // One call per resulting state. For example, three items checked and two unchecked
            // give two calls.
            foreach (var group in changes.GroupBy(c => c.Value))
            {
                this.criteriaService.EnableElements(group.Select(c => c.Key).ToList(), group.Key);
            }
        }

        private void CriteriaServiceTreeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes on tree items matter. Other properties and senders are
            // ignored.
            if (e.PropertyName != nameof(TreeItem.IsChecked) || !(sender is TreeItem treeItem))
            {
                return;
            }

            // The item's value may hold either the identity itself or the element carrying it.
            // Anything else is ignored.
            var identity = treeItem.Value as ReportElementIdentity ?? (treeItem.Value as ReportElement)?.Id;
            if (identity == null)
            {
                return;
            }

            if (this.isGroupActionRunning)
            {
                // Keyed by identity, so the last state wins. An item toggled twice in one action
                // sends only its final state.
                this.pendingChanges[identity] = treeItem.IsChecked;
            }
            else
            {
                this.criteriaService.EnableElements(new[] { identity }, treeItem.IsChecked);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
