/*
 * Code-behind for a selection window. Once its data context becomes a
 * PartElementSelectionViewModel, it closes itself when the model asks and scrolls the content tree
 * to items the model moves. On load it selects the model's preselected items and brings the first
 * one into view.
 */
#region Using Directives

using System.Linq;
using System.Windows;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Common;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// Interaction logic for PartElementSelectionWindow.xaml
    /// </summary>
    public partial class PartElementSelectionWindow
    {
        public PartElementSelectionWindow()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.PartElementSelectionWindow_DataContextChanged;
        }

        private void PartElementSelectionWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            // Any other data context type is ignored, and the window then has no close or scroll
            // handling.
            if (!(this.DataContext is PartElementSelectionViewModel viewModel))
            {
                return;
            }

            viewModel.Close += this.ViewModel_Close;

            viewModel.TreeItemMoved += (s, args) => this.ReportContentTree.BringItemToView(args.Item);
        }

        private void ViewModel_Close(object sender, WindowClosingEventArgs e)
        {
            // The model's CloseResult becomes the dialog result, which is the value ShowDialog
            // returns.
            this.DialogResult = e.CloseResult;
            this.Close();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is PartElementSelectionViewModel viewModel))
            {
                return;
            }

            // This is skipped when nothing is preselected, since First would throw on an empty
            // sequence.
            if (!viewModel.PreselectedItems.IsNullOrEmpty())
            {
                this.ReportContentTree.SelectItems(viewModel.PreselectedItems);
                this.ReportContentTree.BringItemToView(viewModel.PreselectedItems.First());
            }
        }
    }
}
