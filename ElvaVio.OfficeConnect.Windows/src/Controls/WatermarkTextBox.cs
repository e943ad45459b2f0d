/*
 * Text box that shows a hint text while it is empty, passing the hint to the native control
 * through the cue-banner message once a window handle exists.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class WatermarkTextBox : TextBox
    {
        private string watermarkText;

        public WatermarkTextBox()
        {
            this.AutoSize = true;
        }

        [Localizable(true)]
        public string WatermarkText
        {
            get
            {
                return this.watermarkText;
            }
            set
            {
                this.watermarkText = value;
                // Before the handle exists this only stores the text, and OnHandleCreated sends it
                // later.
                this.UpdateWatermark();
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            if (this.IsHandleCreated && !String.IsNullOrEmpty(this.watermarkText))
            {
                // A wParam of 1 keeps the hint visible even while the box has focus.
                NativeMethods.SendMessage(this.Handle, NativeMethods.EM_SETCUEBANNER, (IntPtr)1, this.watermarkText);
            }
        }
    }
}
