/*
 * Code-behind for a WPF dialog: the constructor loads the XAML-defined content, and the OK handler
 * closes the window with a true DialogResult.
 */
using System.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// Interaction logic for CopyMoveSheetWindow.xaml
    /// </summary>
    public partial class CopyMoveSheetWindow : Window
    {
        public CopyMoveSheetWindow()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
