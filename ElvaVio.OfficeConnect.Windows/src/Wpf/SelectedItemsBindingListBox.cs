/*
 * Keeps the ListBox's own SelectedItems and a bound collection holding the same items, in both
 * directions. A change of selection in the list is copied into the bound collection, and a
 * CollectionChanged on the bound collection is copied back into SelectedItems. Each copy replaces
 * the whole target. Both handlers are detached for the length of a copy and attached again
 * afterwards, so the copy's own events don't start a copy back the other way.
 */
using System.Windows;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    /// <summary>
    /// Extends the ListBox to allow binding of the SelectedItems
    /// </summary>
    public class SelectedItemsBindingListBox : ListBox
    {
        public static readonly DependencyProperty BindableSelectedItemsProperty
            = DependencyProperty.Register("BindableSelectedItems", typeof(INotifyCollectionChanged), typeof(SelectedItemsBindingListBox), new PropertyMetadata(OnBindableSelectedItemsPropertyChanged));

        public INotifyCollectionChanged BindableSelectedItems
        {
            get { return (INotifyCollectionChanged)GetValue(BindableSelectedItemsProperty); }
            set { SetValue(BindableSelectedItemsProperty, value); }
        }

        public SelectedItemsBindingListBox()
            : base()
        {
            SelectionChanged += BaseListBoxSelectionChanged;
        }

        /// <summary>
        /// Copies by clearing the target and adding each source item in order. If either list is
        /// null, the target is left untouched; a bound collection that isn't an IList arrives here
        /// as null.
        /// </summary>
        private static void CopyList(IList source, IList target)
        {
            if (source == null || target == null)
            {
                return;
            }

            target.Clear();

            foreach (var item in source)
            {
                target.Add(item);
            }
        }

        private static void OnBindableSelectedItemsPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var newSelection = args.NewValue as INotifyCollectionChanged;
            if (newSelection != null)
            {
                var selectedItemsBindingListBox = target as SelectedItemsBindingListBox;
                if (selectedItemsBindingListBox != null)
                {
                    // Removing before adding keeps one subscription when the same collection is
                    // assigned again, so each change is copied only once.
                    newSelection.CollectionChanged -= selectedItemsBindingListBox.BindableSelectedItemsCollectionChanged;
                    newSelection.CollectionChanged += selectedItemsBindingListBox.BindableSelectedItemsCollectionChanged;
                }
            }
        }

        private void BaseListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Detaching first stops the Clear and Add calls in CopyList from raising
            // CollectionChanged back into BindableSelectedItemsCollectionChanged.
            UnsubscribeFromEvents();
            CopyList(SelectedItems, BindableSelectedItems as IList);
            SubscribeToEvents();
        }

        private void BindableSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UnsubscribeFromEvents();
            CopyList(BindableSelectedItems as IList, SelectedItems);
            SubscribeToEvents();
        }

        /// <summary>
        /// Attaches to whatever collection BindableSelectedItems holds at this moment, matching the
        /// one UnsubscribeFromEvents detached from.
        /// </summary>
        private void SubscribeToEvents()
        {
            SelectionChanged += BaseListBoxSelectionChanged;
            if (BindableSelectedItems != null)
            {
                BindableSelectedItems.CollectionChanged += BindableSelectedItemsCollectionChanged;
            }
        }

        private void UnsubscribeFromEvents()
        {
            SelectionChanged -= BaseListBoxSelectionChanged;
            if (BindableSelectedItems != null)
            {
                BindableSelectedItems.CollectionChanged -= BindableSelectedItemsCollectionChanged;
            }
        }
    }
}
