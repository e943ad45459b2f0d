/*
 * Forwards the add button and the tree's group-action start and completion events to the
 * ReportFiltersViewModel. Each handler does nothing when the data context is null or of another
 * type.
 */
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using System.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
	/// <summary>
	/// Interaction logic for ReportFiltersControl.xaml
	/// </summary>
	public partial class ReportFiltersControl
	{
		public ReportFiltersControl()
		{
			InitializeComponent();
		}

		void AddButtonClicked(object sender, RoutedEventArgs e)
		{
			if (this.DataContext is ReportFiltersViewModel viewModel)
			{
				viewModel.ShowFilterSelection();
			}
		}

		/// <summary>
		/// The started and completed handlers bracket one tree group action, so the view model is
		/// told at both ends.
		/// </summary>
		void TreeGroupActionStarted(object sender, System.EventArgs e)
		{
			if (this.DataContext is ReportFiltersViewModel viewModel)
			{
				viewModel.HandleGroupActionStarted();
			}
		}

		void TreeGroupActionCompleted(object sender, System.EventArgs e)
		{
			if (this.DataContext is ReportFiltersViewModel viewModel)
			{
				viewModel.HandleGroupActionCompleted();
			}
		}
	}
}
