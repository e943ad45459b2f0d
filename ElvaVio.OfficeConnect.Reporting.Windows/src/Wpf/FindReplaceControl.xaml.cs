/*
 * Code-behind for a find/replace panel that works with a FindReplaceViewModel. Initialize must run
 * first: it sets the data context, subscribes to property changes and stores the view model that
 * every other method reads. When the view model's selected find items change, the matching tree
 * nodes are selected, their ancestors expanded, and focus moves. When its replace-result flag
 * changes, the result grid's columns are reshaped. A double-click or Enter on a result row sends
 * that row's "LocationPart" value to the view model's location command.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
	/// <summary>
	/// Interaction logic for FindReplaceControl.xaml
	/// </summary>
	public partial class FindReplaceControl : UserControl
	{
		private FindReplaceViewModel viewModel;

		public FindReplaceControl()
		{
			this.InitializeComponent();
		}

		public void Initialize(FindReplaceViewModel viewModel)
		{
			// The null check throws before anything is changed, so a failed call leaves no data
			// context and no event subscription behind.
			this.DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

			this.RegisterViewModelEvents(viewModel);
			this.viewModel = viewModel;
		}

		/// <summary>
		/// Returns whatever the tree's focus call reports. Focus goes into the tree when there are
		/// selected find items, and otherwise into its search box.
		/// </summary>
		public bool SetInitialFocus()
		{
			this.Focus();

			if (this.viewModel.SelectedFindItems != null && this.viewModel.SelectedFindItems.Any())
				return this.findTree.SetFocusToTree();
			else
				return this.findTree.SetFocusToSearchBox();
		}

		private void RegisterViewModelEvents(FindReplaceViewModel viewModel)
		{
			viewModel.PropertyChanged += this.ViewModelPropertyChanged;
		}

		private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(nameof(this.viewModel.SelectedFindItems)))
			{
				// Selection is applied before focus is moved, so SetInitialFocus sees the new
				// items and focuses the tree rather than the search box.
				FindReplaceControl.SelectTreeItems(this.findTree, this.viewModel.SelectedFindItems);

				this.SetInitialFocus();
			}
			else if (e.PropertyName.Equals(nameof(this.viewModel.IsReplaceResult)))
			{
				if (this.viewModel.IsReplaceResult)
				{
					this.IconColumn.Visibility = Visibility.Visible;
					this.MessageColumn.Visibility = Visibility.Visible;

					// Replace results show the icon and message columns, so the sheet column sizes
					// to its content instead of taking a large star share.
					this.SheetColumn.Width = DataGridLength.Auto;
				}
				else
				{
					this.IconColumn.Visibility = Visibility.Collapsed;
					this.MessageColumn.Visibility = Visibility.Collapsed;

					this.SheetColumn.Width = new DataGridLength(80, DataGridLengthUnitType.Star);
				}
			}
		}

		private static void SelectTreeItems(MultipleSelectionSearchTree treeView, IEnumerable<TreeItem> treeItems)
		{
			// The sequence is copied once so it is not enumerated again for each length check and
			// the loop.
			TreeItem[] items = treeItems.ToArray();

			if (items.Length == 0)
				return;

			if (items.Length == 1)
			{
				// A single item is selected without expanding its ancestors.
				treeView.SelectItem(items[0], true);
			}
			else if (items.Length > 1)
			{
				bool firstSelect = true;
				foreach (var item in items)
				{
					FindReplaceControl.ExpandParent(item);

					// Only the first call passes true. For three items the calls pass true, false,
					// false.
					treeView.SelectItem(item, firstSelect);
					firstSelect = false;
				}
			}
		}

		/// <summary>
		/// Walks up the parent chain and expands every ancestor, stopping at the first item whose
		/// Parent is null. A null item is ignored.
		/// </summary>
		private static void ExpandParent(TreeItem item)
		{
			if (item?.Parent != null)
			{
				item.Parent.IsExpanded = true;
				FindReplaceControl.ExpandParent(item.Parent);
			}
		}

		private void ResultRowLoading(object sender, DataGridRowEventArgs e)
		{
			// Stores the row's zero-based index in Tag each time the grid loads a row.
			e.Row.Tag = e.Row.GetIndex();
		}

		private void ResultGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.NavigateToSelectedLocation();
		}

		private void ResultGrid_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				this.NavigateToSelectedLocation();

				// mark as handled to avoid Enter key moving current selected cell.
				e.Handled = true;
			}
		}

		private void NavigateToSelectedLocation()
		{
			// Nothing happens when no row is selected or the selected item is not a DataRowView.
			if (!(this.ResultGrid.SelectedItem is DataRowView row))
				return;

			var locationPart = row["LocationPart"];

			if (this.viewModel.SelectLocationCommand.CanExecute(locationPart))
				this.viewModel.SelectLocationCommand.Execute(locationPart);
		}

	}
}
