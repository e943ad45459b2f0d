using System.Windows;
using System.Windows.Controls;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    public class MultipleSelectionDataGrid : DataGrid
    {
        /// <summary>
        /// Binds two-way by default so the grid's selection flows back to the bound list without
        /// setting Mode in XAML.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList",
                                        typeof(System.Collections.IList),
                                        typeof(MultipleSelectionDataGrid),
                                        new FrameworkPropertyMetadata(null,
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public MultipleSelectionDataGrid()
        {
            SelectionChanged += CustomDataGridSelectionChanged;
        }

        private void CustomDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItems is the same list object each time, so the setter's reference check
            // skips the selection work after the first assignment.
            SelectedItemsList = SelectedItems;
        }

        public System.Collections.IList SelectedItemsList
        {
            get { return (System.Collections.IList)GetValue(SelectedItemsListProperty); }
            set
            {
                // Only a different list object triggers selecting its rows; the same reference is
                // stored without touching row state.
                if (!object.ReferenceEquals(value, SelectedItemsList))
                {
                    // Value has changed. if we are going to set selected items then we need to do a little
                    // more leg work to make sure that the visual state is what someone expects it to be
                    if (value != null)
                    {
                        foreach (var item in value)
                        {
                            DataGridRow row = ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;

                            // We can't edit the selected items until they are scrolled into view, so we will
                            // scroll them into view if they appear to not be
                            if (row == null)
                            {
                                // Rows that are not realised have no container, so scrolling
                                // generates one; items still without a row are skipped.
                                ScrollIntoView(item);
                                row = ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                            }

                            if (row != null)
                            {
                                // Each row takes focus in turn, so the last item in the list ends
                                // up focused.
                                row.Focus();
                                row.IsSelected = true;
                            }
                        }
                    }
                }

                SetValue(SelectedItemsListProperty, value);
            }
        }
    }
}
