namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Text box whose selection start and length can be bound (two-way by default), so a view
    /// model can read and place the caret, for example to insert text where it stands.
    /// </summary>
    public class SelectionBindingTextBox : TextBox
    {
        public static readonly DependencyProperty BindableSelectionStartProperty =
            DependencyProperty.Register(
                "BindableSelectionStart",
                typeof(int),
                typeof(SelectionBindingTextBox),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBindableSelectionChanged));

        public static readonly DependencyProperty BindableSelectionLengthProperty =
            DependencyProperty.Register(
                "BindableSelectionLength",
                typeof(int),
                typeof(SelectionBindingTextBox),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBindableSelectionChanged));

        /// <summary>
        /// Set while the text box copies its own selection into the bindable properties. It stops
        /// the change callback from calling Select back on the selection being copied.
        /// </summary>
        private bool isUpdatingSelection;

        public int BindableSelectionStart
        {
            get { return (int)this.GetValue(BindableSelectionStartProperty); }
            set { this.SetValue(BindableSelectionStartProperty, value); }
        }

        public int BindableSelectionLength
        {
            get { return (int)this.GetValue(BindableSelectionLengthProperty); }
            set { this.SetValue(BindableSelectionLengthProperty, value); }
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Without the flag, setting the start would call Select with the old length before the
            // new length is copied.
            this.isUpdatingSelection = true;
            try
            {
                this.BindableSelectionStart = this.SelectionStart;
                this.BindableSelectionLength = this.SelectionLength;
            }
            finally
            {
                this.isUpdatingSelection = false;
            }
        }

        /// <summary>
        /// Runs when either bindable property changes from outside. Setting start and length one
        /// after the other calls Select twice, and the first call uses the other property's current
        /// value.
        /// </summary>
        private static void OnBindableSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (SelectionBindingTextBox)d;
            if (!textBox.isUpdatingSelection)
            {
                // Select raises SelectionChanged, which writes the resulting selection back into
                // both properties.
                textBox.Select(textBox.BindableSelectionStart, textBox.BindableSelectionLength);
            }
        }
    }
}
