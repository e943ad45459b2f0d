namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Drop-down list of colours, each shown as a swatch with its name.
    /// </summary>
    public class ColorPicker : UserControl
    {
        /// <summary>
        /// The combo box is the whole content of the control; items, selection and the template all
        /// live on it.
        /// </summary>
        private readonly ComboBox comboBox;

        public ColorPicker()
        {
            // The item template is built in code: a horizontal panel holding a 24 by 12 swatch
            // filled from the item's Brush, a 6-unit gap, then the item's Name.
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(FrameworkElement.WidthProperty, 24.0);
            swatch.SetValue(FrameworkElement.HeightProperty, 12.0);
            swatch.SetValue(Shape.StrokeProperty, Brushes.Gray);
            swatch.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0));
            swatch.SetBinding(Shape.FillProperty, new Binding(nameof(ColorPickerItem.Brush)));
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(ColorPickerItem.Name)));
            panel.AppendChild(swatch);
            panel.AppendChild(name);

            this.comboBox = new ComboBox { ItemTemplate = new DataTemplate { VisualTree = panel } };
            // Keeps each item's Selected flag in step with the combo box. Items are matched by
            // reference, so at most one is marked, and clearing the selection unmarks all.
            this.comboBox.SelectionChanged += (sender, e) =>
            {
                foreach (var item in this.Items ?? Enumerable.Empty<ColorPickerItem>())
                {
                    item.Selected = ReferenceEquals(item, this.comboBox.SelectedItem);
                }
            };
            this.Content = this.comboBox;
        }

        public ICollection<ColorPickerItem> Items
        {
            // Null when the source was set some other way and isn't an ICollection of
            // ColorPickerItem.
            get => this.comboBox.ItemsSource as ICollection<ColorPickerItem>;
            set => this.comboBox.ItemsSource = value;
        }

        public ColorPickerItem SelectedItem
        {
            get => this.comboBox.SelectedItem as ColorPickerItem;
            set => this.comboBox.SelectedItem = value;
        }
    }
}
