/*
 * A label that draws its text word-wrapped, then an etched horizontal line made of a dark and a
 * light one-pixel stroke running from the end of the text to the right edge, and grows its height
 * to fit the text.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class GroupLine : Label
    {
        /// <summary>
        /// Its width of 3 is kept free on the right when measuring and drawing text, and also
        /// separates the text from the line.
        /// </summary>
        private static readonly Size padding = new Size(3, 0);

        public GroupLine()
        {
        }

        [Browsable(false)]
        public override Color ForeColor
        {
            // The text colour is fixed to the system control text colour; disabled text uses
            // GrayText instead.
            get { return SystemColors.ControlText; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            Size textSize = TextRenderer.MeasureText(e.Graphics, this.Text, this.Font, this.Bounds.Size - padding, TextFormatFlags.WordBreak);
            int textEndX = textSize.Width;
            // Without text the line is centred in the control; with text it aligns with the middle
            // of the text block. Text measuring 60x15 in a label 200 px wide gives a line from x
            // 63 to 199 at y 7, with the light stroke at y 8.
            int lineY = this.Height / 2;

            if (!string.IsNullOrEmpty(this.Text))
            {
                textEndX += padding.Width;
                lineY = textSize.Height / 2;

                // Draw the text
                Size size = this.Bounds.Size - padding;
                Rectangle rectangle = new Rectangle(0, 0, size.Width, size.Height);
                Color color = this.Enabled ? this.ForeColor : SystemColors.GrayText;
                TextRenderer.DrawText(e.Graphics, this.Text, this.Font, rectangle, color, TextFormatFlags.WordBreak);

                // The control is resized during painting to match the height of the wrapped text.
                this.Height = textSize.Height;
            }

            if (textEndX >= this.Width)
            {
                // Not enough space to draw these lines
                return;
            }

            // Draw the line to the right of this text, as close to the center as possible
            using (Pen darkPen = new Pen(SystemColors.ControlDark, 1.0f))
            using (Pen lightPen = new Pen(SystemColors.ControlLightLight, 1.0f))
            {
                e.Graphics.DrawLine(darkPen, textEndX, lineY, this.Width - 1, lineY);
                e.Graphics.DrawLine(lightPen, textEndX, lineY + 1, this.Width - 1, lineY + 1);
            }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Set the height as large as possible to avoid textbox thinking its too small and doing clipping
            Size textSize = TextRenderer.MeasureText(this.Text, this.Font, this.Bounds.Size - padding, TextFormatFlags.WordBreak);
            // Height only grows here; shorter text leaves it unchanged.
            if (textSize.Height > this.Bounds.Height)
            {
                this.Height = textSize.Height;
            }

            base.OnTextChanged(e);
        }
    }
}
