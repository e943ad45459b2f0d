/*
 * Code-behind for a properties dialog: OK sets a true dialog result, the window stops being
 * topmost once rendered, and report filters reload once, on the first tab selection change that
 * finds a DocumentPropertiesViewModel.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using System;
using System.Windows.Controls;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// Interaction logic for DocumentPropertiesWindow.xaml
    /// </summary>
    public partial class DocumentPropertiesWindow
    {
        /// <summary>
        /// Set only after the reload runs, so later tab changes skip it.
        /// </summary>
        private bool filterTabSelected = false;

        public DocumentPropertiesWindow()
        {
            InitializeComponent();
        }

        private void OkClick(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Activate brings the dialog to the foreground after it stops being topmost.
            this.Topmost = false;

            this.Activate();
        }

        private void TabSelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!this.filterTabSelected)
            {
                var model = this.DataContext as DocumentPropertiesViewModel;
                if (model != null)
                {
                    model.ReportFiltersViewModel.Reload();
                    this.filterTabSelected = true;
                }
            }
        }
    }
}
