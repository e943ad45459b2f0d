/*
 * Hosts a WPF dialog that its view model drives: the view model's Close event sets the dialog
 * result and closes the window.
 */
using System.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// Interaction logic for ElementSelectionWindow.xaml
    /// </summary>
    public partial class ElementSelectionWindow : Window
    {
        public ElementSelectionWindow(ElementSelectionViewModel elementSelectionViewModel)
        {
            this.DataContext = elementSelectionViewModel ?? throw new System.ArgumentNullException(nameof(elementSelectionViewModel));

            this.InitializeComponent();

            elementSelectionViewModel.Close += (sender, e) =>
            {
                this.DialogResult = e.CloseResult;
                this.Close();
            };
        }

        /// <summary>
        /// Turns off Topmost after the first render and activates the window, so it comes to the
        /// front when shown and afterwards stacks normally.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            this.Topmost = false;
            this.Activate();
        }
    }
}
