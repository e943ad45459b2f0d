/*
 * Keeps the report-groups grid selection and the view model's SelectedItems in step in both
 * directions. A Suppression flag is raised while the grid writes its selection into the view
 * model, so the change notification that follows is not sent back into the grid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.Common;
using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
	/// <summary>
	/// Interaction logic for ManageGroupsControl.xaml
	/// </summary>
	public partial class ManageGroupsControl
	{
		readonly ManageGroupsViewModel manageGroupsViewModel;
		readonly Suppression updateSelectedItemsSuppression = new Suppression();

		public ManageGroupsControl(ManageGroupsViewModel manageGroupsViewModel)
		{
			// The data context is set before InitializeComponent, so XAML bindings resolve against
			// the view model as soon as they are created.
			this.DataContext = manageGroupsViewModel ?? throw new ArgumentNullException(nameof(manageGroupsViewModel));
			this.manageGroupsViewModel = manageGroupsViewModel;

			this.InitializeComponent();

			this.manageGroupsViewModel.PropertyChanged += ManageGroupsViewModel_PropertyChanged;
			this.ReportGroupsGrid.SelectionChanged += ReportGroupsGrid_SelectionChanged;
		}

		void ReportGroupsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The finally block always resumes, even if the setter throws. Without it, later
			// view-model selection changes would never reach the grid again.
			updateSelectedItemsSuppression.Suppress();
			try
			{
				this.manageGroupsViewModel.SelectedItems =
					this.ReportGroupsGrid.SelectedItems.OfType<ManageGroupsViewModelItem>();
			}
			finally
			{
				updateSelectedItemsSuppression.Resume();
			}
		}

		void ManageGroupsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!updateSelectedItemsSuppression.IsSuppressed && e != null)
			{
				// Only the SelectedItems property is handled, matched ordinally. A null
				// SelectedItems is passed to the grid as a null list.
				if (e.PropertyName?.Equals(nameof(ManageGroupsViewModel.SelectedItems), StringComparison.Ordinal) == true)
				{
					this.ReportGroupsGrid.SelectedItemsList =
						this.manageGroupsViewModel.SelectedItems?.ToList();
				}
			}
		}

		public void SetInitialFocus()
		{
			this.ReportGroupsGrid.Focus();
		}

		private void ReportGroupsGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			// Stores the row's zero-based index in Tag when the grid loads the row.
			e.Row.Tag = e.Row.GetIndex();
		}
	}
}
