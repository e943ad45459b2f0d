namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// The toggle in front of a tree item that shows and hides its children: "+" while collapsed,
    /// "−" while expanded. It never takes focus, so clicking it leaves the focus in the tree.
    /// </summary>
    public class ExpandButton : ToggleButton
    {
        public ExpandButton()
        {
            this.Focusable = false;
            this.Width = 16;
            this.Padding = new Thickness(0);
            this.Content = "+";
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            this.Content = "\u2212";
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            this.Content = "+";
        }
    }
}
