namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Label that keeps its width and grows or shrinks in height so that its text, wrapped at that
    /// width, is shown whole.
    /// </summary>
    public class AutoSizeLabel : Label
    {
        public AutoSizeLabel()
        {
            this.AutoSize = false;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.FitHeight();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            this.FitHeight();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.FitHeight();
        }

        private void FitHeight()
        {
            var width = this.Width - this.Padding.Horizontal;
            if (width <= 0)
            {
                return;
            }

            var textSize = TextRenderer.MeasureText(this.Text, this.Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak);
            var height = textSize.Height + this.Padding.Vertical;
            // Setting the same height again raises no SizeChanged, so this does not recurse.
            if (this.Height != height)
            {
                this.Height = height;
            }
        }
    }
}
