/*
 * Code-behind for a message grid that leaves filtering and navigation to a MessageListViewModel
 * taken from DataContext. Each item is filtered through the view model's ShouldDisplayMessage, and
 * when the filter changes the grid's default view is refreshed to run that filter again. A
 * left-button double-click or Return on a row passes the grid's current DocumentMessage to the
 * view model's SelectLocation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    /// <summary>
    /// Interaction logic for MessageList.xaml
    /// </summary>
    public partial class MessageList : UserControl
    {
        public MessageList()
        {
            InitializeComponent();
        }

        private void OnFilterMessages(object sender, FilterEventArgs e)
        {
            var viewModel = DataContext as MessageListViewModel;
            if (viewModel == null)
            {
                return;
            }

            // An item that isn't a DocumentMessage reaches ShouldDisplayMessage as null.
            e.Accepted = viewModel.ShouldDisplayMessage(e.Item as DocumentMessage);
        }

        private void OnFilterChanged(object sender, RoutedEventArgs e)
        {
            if (MessagesGrid.ItemsSource == null)
            {
                return;
            }

            // Refresh makes the view run OnFilterMessages again for every item, so rows follow the
            // new filter settings.
            CollectionViewSource.GetDefaultView(MessagesGrid.ItemsSource).Refresh();
        }

        private void RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SelectLocation();
            }
        }

        private void RowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SelectLocation();
                // Marking the key handled stops Return from being routed on to other handlers.
                e.Handled = true;
            }
        }

        private void SelectLocation()
        {
            var viewModel = DataContext as MessageListViewModel;
            if (viewModel == null)
            {
                return;
            }

            // CurrentItem is the row of the grid's current cell. A null or non-DocumentMessage
            // item leaves the view model uncalled.
            var message = MessagesGrid.CurrentItem as DocumentMessage;
            if (message == null)
            {
                return;
            }

            viewModel.SelectLocation(message);
        }
    }
}
