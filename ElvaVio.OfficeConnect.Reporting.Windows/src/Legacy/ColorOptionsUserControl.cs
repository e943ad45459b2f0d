/*
 * Lets the user choose fill colors for element cells and label cells from a fixed palette through
 * two hosted WPF color pickers. OnLoad fills each picker and preselects the entry that matches the
 * stored setting. After that, the two properties read the pickers and fall back to the stored
 * setting while nothing is selected.
 */
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Forms;
    using ElvaVio.OfficeConnect.Windows.Wpf;

    public partial class ColorOptionsUserControl : UserControl
    {
        /// <summary>
        /// Palette shown in both pickers, in this order. It has no duplicates, so at most one item
        /// per picker is flagged selected.
        /// </summary>
        private readonly ExcelColor[] availableColors = new[]
        {
            ExcelColor.LightYellow,
            ExcelColor.DarkYellow,
            ExcelColor.Gray25,
            ExcelColor.Gray50,
            ExcelColor.BrightGreen,
            ExcelColor.DarkGreen,
            ExcelColor.Teal,
            ExcelColor.White,
            ExcelColor.Turquoise,
            ExcelColor.DarkBlue,
            ExcelColor.LightBlue,
            ExcelColor.Black,
            ExcelColor.Pink,
            ExcelColor.Violet,
            ExcelColor.DarkRed,
            ExcelColor.Red,
            ExcelColor.NoFill,
        };

        public ColorOptionsUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each item's Value holds the ExcelColor the item was built from, so the cast recovers it.
        /// </summary>
        public ExcelColor SelectedElementsColor => (ExcelColor)(this.elementsColorPicker.SelectedItem?.Value
                                                   ?? SettingsProxy.ElementCellsFillColor);

        public ExcelColor SelectedLabelsColor => (ExcelColor)(this.labelsColorPicker.SelectedItem?.Value
                                                 ?? SettingsProxy.LabelCellsFillColor);

        /// <summary>
        /// Separate calls give each picker its own items, so the two pickers never share item
        /// objects or their Selected flags.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            ( ICollection<ColorPickerItem> items, ColorPickerItem selectedItem) = this.GetColorPickerItems((ExcelColor)SettingsProxy.ElementCellsFillColor);
            this.elementsColorPicker.Items = items;
            this.elementsColorPicker.SelectedItem = selectedItem;

            (items, selectedItem) = this.GetColorPickerItems((ExcelColor)SettingsProxy.LabelCellsFillColor);
            this.labelsColorPicker.Items = items;
            this.labelsColorPicker.SelectedItem = selectedItem;
        }

        /// <summary>
        /// Example: Teal flags and returns the seventh item. A color outside the palette, such as
        /// VeryLightBlue, flags nothing and yields null as the selected item.
        /// </summary>
        private (ICollection<ColorPickerItem> items, ColorPickerItem selectedItem) GetColorPickerItems(ExcelColor selectedColor)
        {
            Collection<ColorPickerItem> result = new Collection<ColorPickerItem>();
            ColorPickerItem selectedItem = null;

            foreach (ExcelColor availableColor in this.availableColors)
            {
                var item = new ColorPickerItem(availableColor.ToStringValue(), availableColor.ToColor(), availableColor);
                if (availableColor == selectedColor)
                {
                    item.Selected = true;
                    selectedItem = item;
                }
                result.Add(item);
            }

            return (result, selectedItem);
        }
    }
}
