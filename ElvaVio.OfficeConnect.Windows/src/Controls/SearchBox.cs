/*
 * A search field that shows a magnifier icon while empty and a clear button once text is entered.
 * Clearing empties the text, and the TextChanged handler then swaps the icons back.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using ElvaVio.OfficeConnect.Windows.Properties;

    public partial class SearchBox : System.Windows.Forms.UserControl
    {
        public WatermarkTextBox TextBox
        {
            get { return this.searchTextBox; }
        }

        public SearchBox()
        {
            this.InitializeComponent();

            this.searchTextBox.TextChanged += (sender, args) =>
            {
                var hasText = !string.IsNullOrEmpty(this.searchTextBox.Text);
                this.searchPictureBox.Visible = !hasText;
                this.clearButton.Visible = hasText;
            };

            this.searchPictureBox.Image = Resources.search16.ScaleBitmap();
            this.clearButton.BackgroundImage = Resources.VSO_Close_16x.ScaleBitmap();
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            this.searchTextBox.Text = string.Empty;
        }
    }
}
