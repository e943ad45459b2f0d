/*
 * Code-behind for a properties dialog that is closed with a true result by a button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// Interaction logic for SelectionPropertiesWindow.xaml
    /// </summary>
    public partial class SelectionPropertiesWindow : Window
    {
        public SelectionPropertiesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog also closes it, so no Close call
        /// is needed.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false;
            this.Activate();
        }
    }
}
