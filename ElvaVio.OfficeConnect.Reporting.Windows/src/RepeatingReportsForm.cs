/*
 * Dialog for choosing a type, a delimiter, repeating elements and a report name, backed by a
 * RepeatingReportsViewModel. The constructor loads the type tree into the combo tree, selects the
 * view model's default item, and pushes that type into the view model. Changing the type or the
 * delimiter re-reads the view model's report name options. The WPF element tree and the report
 * name and refresh controls are bound to the view model. Create closes the dialog with OK only
 * when at least one element is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    public partial class RepeatingReportsForm: Form
    {
        private readonly RepeatingReportsViewModel viewModel;
        /// <summary>
        /// Raised while the delimiter list is being bound, so the SelectedIndexChanged events this
        /// fires do not write back to the view model.
        /// </summary>
        private readonly Suppression suppresSelectionChange = new Suppression();

        public RepeatingReportsForm(RepeatingReportsViewModel viewModel)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            // Must run first: every later step touches controls that InitializeComponent creates.
            InitializeComponent();

            InitializeElementsTree();

            comboTree.TreeView.BeforeSelect += this.TreeViewOnBeforeSelect;
            comboTree.TreeView.AfterSelect += this.TreeViewOnAfterSelect;

            suppresSelectionChange.Suppress();
            try
            {
                delimiterComboBox.DataSource = this.viewModel.Delimiters;
                delimiterComboBox.DisplayMember = "Name";
                delimiterComboBox.SelectedItem = this.viewModel.SelectedDelimiter;
            }
            finally
            {
                suppresSelectionChange.Resume();
            }
            // Runs before UpdateControlsDataSource because AddNodes selects the default node that
            // UpdateControlsDataSource reads; with no default, nothing is pushed to the view
            // model.
            PopulateTypesTree();
            UpdateControlsDataSource();

            reportNameComboBox.DataBindings.Add("SelectedItem", this.viewModel, "SelectedReportNameOption");
            refreshSheetsCheckbox.DataBindings.Add("Checked", this.viewModel, "RefreshRepeatedReports");
        }

        private void InitializeElementsTree()
        {
            var tree = elementsTreeElementHost.Child as MultipleSelectionSearchTree;
            tree.ShowCheckBoxes = true;

            // The path "ElementsTree" is resolved against the DataContext that is set at the end
            // of this method.
            tree.SetBinding(MultipleSelectionSearchTree.TreeItemsProperty, "ElementsTree");

            tree.AllowSelectAndClearAll = true;

            tree.DataContext = viewModel;
        }

        private void TreeViewOnBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            var itemIdentity = e.Node?.Tag as EntityIdentityTreeItem;
            // The drop-down closes only for a selectable identity node; group nodes, or nodes with
            // another tag or none, leave it open so the user can keep browsing.
            comboTree.CloseTreeOnSelect = itemIdentity?.Selectable ?? false;
        }

        private void TreeViewOnAfterSelect(object sender, TreeViewEventArgs e)
        {
            UpdateControlsDataSource();
        }

        private void UpdateControlsDataSource()
        {
            var identity = comboTree.SelectedNode?.Tag as EntityIdentityTreeItem;

            // No selection, or a node whose tag is not an identity item, leaves the view model and
            // the report names unchanged.
            if(identity == null)
                return;

            // The setter is called only on a real change, so reselecting the same type does
            // nothing extra.
            if(viewModel.SelectedTypeIdentity != identity.Value)
            {
                viewModel.SelectedTypeIdentity = identity.Value;
            }

            SetReportNameOptionsDataSource();
        }

        private void SetReportNameOptionsDataSource()
        {
            // Reassigned on every call so the combo box shows the list the view model currently
            // exposes.
            reportNameComboBox.DataSource = viewModel.ReportNameOptions;
            reportNameComboBox.DisplayMember = "DisplayText";
        }

        private void PopulateTypesTree()
        {
            AddNodes(comboTree.TreeView.Nodes, viewModel.TypesTree);
        }

        /// <summary>
        /// Walks the items depth first, keyed by the Id in invariant culture. If several items
        /// equal DefaultItem, the last one visited stays selected.
        /// </summary>
        private void AddNodes(TreeNodeCollection nodes, IEnumerable<ITreeItem> items)
        {
            foreach(var item in items)
            {
                var node = nodes.Add(item.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), item.Name);
                node.Tag = item;

                if(item.Equals(viewModel.DefaultItem))
                {
                    comboTree.SelectedNode = node;
                }

                if(item.Expanded)
                {
                    node.Expand();
                }

                AddNodes(node.Nodes, item.Children);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }

                // Detaches the handlers added in the constructor.
                comboTree.TreeView.BeforeSelect -= this.TreeViewOnBeforeSelect;
                comboTree.TreeView.AfterSelect -= this.TreeViewOnAfterSelect;
            }

            base.Dispose(disposing);
        }

        private void delimiterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips the events raised while the constructor binds the list.
            if(suppresSelectionChange.IsSuppressed)
                return;

            viewModel.SelectedDelimiter = (Delimiter)delimiterComboBox.SelectedItem;
            SetReportNameOptionsDataSource();
        }

        private void createButton_Click(object sender, EventArgs e)
        {
            // A null or empty selection shows a message and leaves the dialog open. Setting
            // DialogResult to OK closes the modal form.
            if(viewModel.SelectedIdentities?.Any() != true)
            {
                ApplicationMessageBox.Show(Strings.NoRepeatingElementSelectedMessage);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
