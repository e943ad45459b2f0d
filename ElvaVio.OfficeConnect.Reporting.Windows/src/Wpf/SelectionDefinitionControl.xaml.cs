/*
 * Once a SelectionDefinitionViewModel becomes the data context, six context-menu items are pointed
 * at its commands, with the content tree's SelectedItems as the parameter. Each item is made
 * visible only while it is enabled, so items whose command cannot run disappear from the menu.
 * Whenever any of these items changes visibility, the three separators are recomputed so that only
 * separators standing between visible groups are shown. A double-click runs the view command on
 * one item. The menu is not opened at all when it would show nothing useful.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
	/// <summary>
	/// Interaction logic for SelectionDefinitionControl.xaml
	/// </summary>
	public partial class SelectionDefinitionControl : UserControl
	{
		private SelectionDefinitionViewModel viewModel;

		public SelectionDefinitionControl()
		{
			InitializeComponent();

			this.DataContextChanged += this.OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue == null)
				return;

			this.viewModel = this.DataContext as SelectionDefinitionViewModel;

			if (this.viewModel == null)
				return;

			// One binding object serves all six items, and its Self source resolves to each target
			// item separately. A command-bound MenuItem's IsEnabled follows the command's
			// CanExecute, and the converter maps false to Collapsed.
			var isEnabledToVisibilityBinding = new Binding
			{
				Path = new PropertyPath(nameof(MenuItem.IsEnabled)),
				RelativeSource = new RelativeSource(RelativeSourceMode.Self),
				Converter = new BooleanToVisibilityConverter()
			};

			this.FindMenuItem.Command = this.viewModel.FindCommand;
			this.FindMenuItem.CommandParameter = this.ReportContentTree.SelectedItems;
			this.FindMenuItem.SetBinding(MenuItem.VisibilityProperty, isEnabledToVisibilityBinding);
			// Each item reports its visibility changes to a shared handler, which then recomputes
			// every separator at once.
			this.FindMenuItem.IsVisibleChanged += this.ContextMenuItemIsVisibleChanged;

			this.ReplaceMenuItem.Command = this.viewModel.ReplaceCommand;
			this.ReplaceMenuItem.CommandParameter = this.ReportContentTree.SelectedItems;
			this.ReplaceMenuItem.SetBinding(MenuItem.VisibilityProperty, isEnabledToVisibilityBinding);
			this.ReplaceMenuItem.IsVisibleChanged += this.ContextMenuItemIsVisibleChanged;

			this.DeleteMenuItem.Command = this.viewModel.DeleteCommand;
			this.DeleteMenuItem.CommandParameter = this.ReportContentTree.SelectedItems;
			this.DeleteMenuItem.SetBinding(MenuItem.VisibilityProperty, isEnabledToVisibilityBinding);
			this.DeleteMenuItem.IsVisibleChanged += this.ContextMenuItemIsVisibleChanged;

			this.ViewMenuItem.Command = this.viewModel.ViewCommand;
			this.ViewMenuItem.CommandParameter = this.ReportContentTree.SelectedItems;
			this.ViewMenuItem.SetBinding(MenuItem.VisibilityProperty, isEnabledToVisibilityBinding);
			this.ViewMenuItem.IsVisibleChanged += this.ContextMenuItemIsVisibleChanged;

			this.SwitchToAbsoluteMenuItem.Command = this.viewModel.SwitchToAbsoluteCommand;
			this.SwitchToAbsoluteMenuItem.CommandParameter = this.ReportContentTree.SelectedItems;
			this.SwitchToAbsoluteMenuItem.SetBinding(MenuItem.VisibilityProperty, isEnabledToVisibilityBinding);
			this.SwitchToAbsoluteMenuItem.IsVisibleChanged += this.ContextMenuItemIsVisibleChanged;

			this.SwitchToRelativeMenuItem.Command = this.viewModel.SwitchToRelativeCommand;
			this.SwitchToRelativeMenuItem.CommandParameter = this.ReportContentTree.SelectedItems;
			this.SwitchToRelativeMenuItem.SetBinding(MenuItem.VisibilityProperty, isEnabledToVisibilityBinding);
			this.SwitchToRelativeMenuItem.IsVisibleChanged += this.ContextMenuItemIsVisibleChanged;
		}

		private void ContextMenuItemIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// For example, with Find visible but both Delete and View collapsed, the first
			// separator collapses.
			this.FindReplaceSeparator.Visibility = (this.FindMenuItem.IsVisible || this.ReplaceMenuItem.IsVisible) && (this.DeleteMenuItem.IsVisible || this.ViewMenuItem.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
			this.ViewDeleteSeparator.Visibility = this.SwitchToAbsoluteMenuItem.IsVisible || this.SwitchToRelativeMenuItem.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			// An empty selection yields null, and the null count comparison is false, so this
			// separator then collapses.
			this.CalendarSeparator.Visibility = (this.SwitchToAbsoluteMenuItem.IsVisible || this.SwitchToRelativeMenuItem.IsVisible) && (this.ReportContentTree.SelectedItems.FirstOrDefault()?.VisibleChildren.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ItemDoubleClicked(object sender, ItemDoubleClickedEventArgs e)
		{
			// The single item is wrapped in an array so ViewCommand receives a collection, as it
			// does from the context menu.
			var item = new[] { e.Item };

			if (this.viewModel.ViewCommand.CanExecute(item))
				this.viewModel.ViewCommand.Execute(item);
		}

		private void OnItemContextMenuOpenning(object sender, ContextMenuEventArgs e)
		{
			// This applies only when the first selected item exists and has no visible children.
			// An empty selection gives null, which is not equal to zero, so the menu opens as
			// usual.
			if (this.ReportContentTree.SelectedItems.FirstOrDefault()?.VisibleChildren.Count == 0)
			{
				// OfType ignores entries that are not MenuItems, such as separators, and All is
				// true for an empty list. Setting Handled cancels the menu, which would otherwise
				// open empty.
				if (this.customItems.Items.OfType<MenuItem>().All(i => i.Visibility == Visibility.Collapsed))
				{
					e.Handled = true;
				}
			}
		}
	}
}
