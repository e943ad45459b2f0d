namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.Windows.Media;

    /// <summary>
    /// A colour offered by the <see cref="ColorPicker"/>: its name, its screen colour and the
    /// value it stands for. An empty colour (no fill) shows as a transparent swatch.
    /// </summary>
    public class ColorPickerItem
    {
        public ColorPickerItem(string name, System.Drawing.Color color, object value)
        {
            this.Name = name;
            this.Color = color;
            this.Value = value;
            this.Brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            this.Brush.Freeze();
        }

        public string Name { get; }

        public System.Drawing.Color Color { get; }

        public object Value { get; }

        public SolidColorBrush Brush { get; }

        public bool Selected { get; set; }
    }
}
