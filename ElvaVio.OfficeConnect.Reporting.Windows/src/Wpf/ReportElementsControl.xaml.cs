/*
 * Acts once a ReportElementsViewModel becomes the data context. It points the context-menu items
 * at that view model's commands and passes the element tree's SelectedItems as the command
 * parameter. The two group menu items are wired only when ApplyGroupsVisible is true; otherwise
 * they are hidden and disabled. Changes to the tree's selection are forwarded to the view model.
 */
using System.Windows;
using System.Windows.Data;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
	/// <summary>
	/// Interaction logic for ReportElementsControl.xaml
	/// </summary>
	public partial class ReportElementsControl
	{
		public ReportElementsControl()
		{
			InitializeComponent();

			DataContextChanged += OnDataContextChanged;
		}

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A null or differently typed data context leaves the menu items with whatever
			// commands they already had.
			if (e.NewValue == null)
				return;

			if (!(this.DataContext is ReportElementsViewModel reportElementsViewModel))
				return;
				
			this.ApplyMenuItem.Command = reportElementsViewModel.ApplyCommand;
			// The parameter is the value SelectedItems returns at the moment this wiring runs.
			this.ApplyMenuItem.CommandParameter = this.ElementsTree.SelectedItems;

			this.FindMenuItem.Command = reportElementsViewModel.FindCommand;
			this.FindMenuItem.CommandParameter = this.ElementsTree.SelectedItems;

			// Lets the element tree collection be changed off the UI thread while bound; the lock
			// object is the one the view model holds while it changes the tree.
			BindingOperations.EnableCollectionSynchronization(
				reportElementsViewModel.ElementTree, reportElementsViewModel.ElementTreeLock);

			if (reportElementsViewModel.ApplyGroupsVisible)
			{
				this.ApplyChildrenGroupMenuItem.Command = reportElementsViewModel.ApplyChildrenGroupCommand;
				this.ApplyChildrenGroupMenuItem.CommandParameter = this.ElementsTree.SelectedItems;

				this.ApplySelectionGroupMenuItem.Command = reportElementsViewModel.ApplySelectionGroupCommand;
				this.ApplySelectionGroupMenuItem.CommandParameter = this.ElementsTree.SelectedItems;
			}
			else
			{
				// Each group item is both collapsed and disabled, so it can be neither seen nor
				// invoked.
				this.ApplyChildrenGroupMenuItem.Visibility = Visibility.Collapsed;
				this.ApplyChildrenGroupMenuItem.IsEnabled = false;

				this.ApplySelectionGroupMenuItem.Visibility = Visibility.Collapsed;
				this.ApplySelectionGroupMenuItem.IsEnabled = false;
			}
		}

		void ElementsTree_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
		{
			// This expects the data context to already be a ReportElementsViewModel when the tree
			// raises the event.
			var viewModel = this.DataContext as ReportElementsViewModel;
			viewModel.OnTreeSelectionChangedEvent(sender, e);
		}
	}
}
