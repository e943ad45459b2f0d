using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The manage groups pane of one workbook: one item per report group in the workbook's
    /// document, ordered by sheet and position, with the commands that edit and remove groups.
    /// </summary>
    public class ManageGroupsViewModel : IManageGroupsViewModel, INotifyPropertyChanged
    {
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;
        private readonly IManageReportGroupsService manageReportGroupService;
        private readonly IManageGroupsViewModelItemCreator itemCreator;
        private readonly IDialogClient dialogClient;
        private IEnumerable<ManageGroupsViewModelItem> selectedItems = Enumerable.Empty<ManageGroupsViewModelItem>();

        public ManageGroupsViewModel(
            DocumentManager documentManager,
            IWorkbookClient workbookClient,
            ICommand editCommand,
            IManageReportGroupsService manageReportGroupService,
            IManageGroupsViewModelItemCreator itemCreator,
            IDialogClient dialogClient)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.EditCommand = editCommand ?? throw new ArgumentNullException(nameof(editCommand));
            this.manageReportGroupService = manageReportGroupService ?? throw new ArgumentNullException(nameof(manageReportGroupService));
            this.itemCreator = itemCreator ?? throw new ArgumentNullException(nameof(itemCreator));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            this.RemoveCommand = new RemoveGroupCommand(workbookClient, this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<ManageGroupsViewModelItem> Items { get; } = new ObservableCollection<ManageGroupsViewModelItem>();

        public IEnumerable<ManageGroupsViewModelItem> SelectedItems
        {
            get => this.selectedItems;
            set
            {
                this.selectedItems = value ?? Enumerable.Empty<ManageGroupsViewModelItem>();
                this.OnPropertyChanged();
            }
        }

        public ICommand EditCommand { get; }

        public ICommand RemoveCommand { get; }

        public bool HasReportGroups => this.Items.Count > 0;

        /// <summary>
        /// Reads the groups of the workbook's document again.
        /// </summary>
        public void LoadItems()
        {
            // The list is cleared first; with no document for the workbook it stays empty.
            this.Items.Clear();
            var document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            if (document != null)
            {
                // Groups are ordered by sheet index, then by first location. A sheet with no
                // worksheet client gets index 0 and sorts first.
                var items = ReportGroupInfo.GetReportGroupInfos(document)
                    .Where(i => i.HasReportGroup)
                    .Select(this.CreateItem)
                    .OrderBy(i => i.SheetIndex)
                    .ThenBy(i => i.FirstLocation)
                    .ToList();

                foreach (var item in items)
                {
                    this.Items.Add(item);
                }
            }

            // The old selection refers to items that were just replaced, so it is cleared.
            // HasReportGroups is computed from Items and is announced by hand.
            this.SelectedItems = Enumerable.Empty<ManageGroupsViewModelItem>();
            this.OnPropertyChanged(nameof(this.HasReportGroups));
        }

        /// <summary>
        /// Groups can be removed while the workbook allows editing groups and their sheet is not
        /// protected.
        /// </summary>
        public IEnumerable<ManageGroupsViewModelItem> GetRemovableItems(IEnumerable<ManageGroupsViewModelItem> items)
        {
            // When groups cannot be edited in this workbook, nothing is removable.
            if (items == null || !this.manageReportGroupService.CanEditGroups(this.workbookClient))
            {
                return Enumerable.Empty<ManageGroupsViewModelItem>();
            }

            return items
                .Where(i => i.ReportGroupInfo.HasReportGroup)
                .Where(i => this.workbookClient.GetWorksheetClient(i.ReportGroupInfo.Sheet.Id)?.IsProtected != true)
                .ToList();
        }

        public void RemoveItems(IEnumerable<ManageGroupsViewModelItem> items)
        {
            // The items are copied once, so the empty check and the removal use the same set.
            var itemList = items?.ToList() ?? new List<ManageGroupsViewModelItem>();
            var document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            if (itemList.Count == 0 || document == null)
            {
                return;
            }

            // The list is reloaded only when the service reports that the groups were removed.
            if (this.manageReportGroupService.RemoveGroups(document, itemList.Select(i => i.ReportGroupInfo).ToList(), this.dialogClient))
            {
                this.LoadItems();
            }
        }

        /// <summary>
        /// Called when the pane closes; the items are dropped.
        /// </summary>
        public void Close()
        {
            // HasReportGroups is not announced here.
            this.Items.Clear();
            this.SelectedItems = Enumerable.Empty<ManageGroupsViewModelItem>();
        }

        private ManageGroupsViewModelItem CreateItem(ReportGroupInfo reportGroupInfo)
        {
            var worksheetClient = this.workbookClient.GetWorksheetClient(reportGroupInfo.Sheet.Id);
            // A sheet without a worksheet client gives an empty name and index 0.
            return this.itemCreator.Create(reportGroupInfo, worksheetClient?.SheetName ?? string.Empty, worksheetClient?.Index ?? 0);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
