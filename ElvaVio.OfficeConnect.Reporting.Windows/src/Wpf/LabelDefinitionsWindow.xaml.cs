/*
 * Code-behind for a dialog that edits label definitions through its view model, which asks for the
 * window to close by raising an event. A list box lets the user press on selected items without
 * losing a multi-item selection, and drag that selection out as copy data. A text box moves its
 * caret under the mouse while something is dragged over it. A shared start position and a
 * pending-click flag link the press, move and release handlers, so they depend on arriving in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// Interaction logic for LabelDefinitionsWindow.xaml
    /// </summary>
    public partial class LabelDefinitionsWindow : Window
    {
        public LabelDefinitionsWindow()
        {
            InitializeComponent();
        }

        public LabelDefinitionsWindow(LabelDefinitionsViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            InitializeComponent();
            viewModel.UserRequestedWindowClose += CloseWindow;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// DataContext is the view model from the constructor. Unsubscribing first keeps the view
        /// model from holding on to this window once it is closed.
        /// </summary>
        private void CloseWindow(object source, EventArgs args)
        {
            LabelDefinitionsViewModel viewModel = this.DataContext as LabelDefinitionsViewModel;
            viewModel.UserRequestedWindowClose -= CloseWindow;
            this.DialogResult = true;
            this.Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false;
            this.Activate();
        }

        /// <summary>
        /// This is set when a press lands on an already selected item. The selection change is then
        /// put off until release, so that a press that turns into a drag keeps the whole selection.
        /// </summary>
        private bool delayClickAction;

        private void LabelTypeValuesListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startDraggingPosition = e.GetPosition(null);
        }

        /// <summary>
        /// If the pressed item is already selected and more than one item is selected, marking the
        /// event handled stops the list box from reducing the selection to the pressed item.
        /// </summary>
        private void LabelTypeValuesListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startDraggingPosition = e.GetPosition(null);
            ListBoxItem listBoxItem = FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
            object item = listBoxItem == null ? null : LabelTypeValuesListBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);

            if (item != null && LabelTypeValuesListBox.SelectedItems.Contains(item))
            {
                if (!LabelTypeValuesListBox.IsFocused)
                {
                    this.Focus();
                }

                delayClickAction = true;

                if (this.LabelTypeValuesListBox.SelectedItems.Count > 1)
                {
                    e.Handled = true;
                }
            }
            else
            {
                delayClickAction = false;
                base.OnPreviewMouseLeftButtonDown(e);
            }
        }

        /// <summary>
        /// This finishes a press that was put off. A plain click reduces the selection to one
        /// entry, and a Ctrl+click deselects the item. The flag is cleared on every release.
        /// </summary>
        private void LabelTypeValuesListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (delayClickAction)
            {
                ListBoxItem listBoxItem = FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
                object item = listBoxItem == null ? null : LabelTypeValuesListBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);

                if (item != null)
                {
                    // The modifier test is an exact match, so Ctrl+Shift fits neither branch and
                    // leaves the selection unchanged.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        LabelTypeValuesListBox.SelectedItem = item;
                        // For example, with A, B and C selected and B clicked, B is set as
                        // SelectedItem and entries from index 1 onward are removed until one
                        // remains.
                        while (LabelTypeValuesListBox.SelectedItems.Count > 1)
                        {
                            LabelTypeValuesListBox.SelectedItems.RemoveAt(1);
                        }
                    }
                    else if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        LabelTypeValuesListBox.SelectedItems.Remove(item);
                    }
                }
            }

            delayClickAction = false;
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T. It starts from the parent, so child itself is never returned, and it returns null at
        /// the root.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject child) where T : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
            {
                return null;
            }

            var parent = parentObject as T;

            if (parent == null)
            {
                return FindAncestor<T>(parentObject);
            }

            return parent;
        }

        /// <summary>
        /// Determine the index of the text caret based on an x,y coordinate (e.g.. a mouse click).
        /// </summary>
        /// <param name="textBox">Text box to get the caret index for.</param>
        /// <param name="point">Location to get character from, relative to the TextBox control.</param>
        /// <returns>Index the text caret should be set to.</returns>
        private static int GetCaretIndexFromPoint(TextBox textBox, System.Windows.Point point)
        {
            // With snapToText set to true, the index of the nearest character is returned even
            // when the point is past the text.
            int charIndex = textBox.GetCharacterIndexFromPoint(point, true);

            // find out which edge of the character is closest (leading/trailing)    
            // MS code uses "if (charIndex < Value.Length - 1)"
            // we don't do that, because we probably don't want "select+1-character", even if we are 
            // after the last char but before the logical return 
            if (charIndex == textBox.Text.Length - 1)
            {                
                System.Windows.Rect r = textBox.GetRectFromCharacterIndex(charIndex);                

                if (point.X > r.X)
                {
                    charIndex++;
                }
            }

            return charIndex;
        }

        /// <summary>
        /// While data is dragged over the text box, the caret follows the mouse to show where a
        /// drop would go. Focusing the box first makes the caret visible.
        /// </summary>
        private void LabelExpressionTextBox_Dragging(object sender, DragEventArgs e)
        {
            TextBox selectionBox = sender as TextBox;

            if (selectionBox != null && e != null)
            {
                if (!selectionBox.IsFocused)
                {
                    this.LabelExpressionTextBox.Focus();
                }

                // Change selection area based on mouse position while dragging.
                // We have to get the position from the selection box so that any
                // horizontal or vertical scrolling is taken into consideration.
                System.Windows.Point dragPoint = e.GetPosition(selectionBox);
                selectionBox.SelectionStart = LabelDefinitionsWindow.GetCaretIndexFromPoint(selectionBox, dragPoint);
                // A zero length collapses any selection, so the caret marks an insertion point.
                selectionBox.SelectionLength = 0;                
            }
        }

        /// <summary>
        /// This is true for the whole of the blocking DoDragDrop call, so mouse moves during the
        /// drag cannot start a second drag.
        /// </summary>
        private bool isDragging;
        private Point startDraggingPosition;

        private void LabelTypeValuesListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only for move events raised by a list item while the left button is
            // held.
            if (!this.isDragging
                && sender is ListBoxItem
                && e.LeftButton == MouseButtonState.Pressed)
            {
                // See if the mouse has move far enough to warrant a drag
                Point currentDragPosition = e.GetPosition(null);
                // For example, a press at (100,50) with the mouse now at (110,52) gives diff
                // (-10,-2). The drag starts once either absolute part exceeds the system minimum
                // drag distance.
                Vector diff = this.startDraggingPosition - currentDragPosition;

                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    this.isDragging = true;
                    DataObject data = new DataObject();
                    // SetData with one argument stores the collection under the format of its own
                    // runtime type, so drop targets must ask for that type.
                    data.SetData(this.LabelTypeValuesListBox.SelectedItems);

                    // Initialize the drag operation
                    DragDrop.DoDragDrop(
                    this.LabelTypeValuesListBox,
                    data,
                    DragDropEffects.Copy);

                    this.isDragging = false;
                }
            }            
        }
    }
}
