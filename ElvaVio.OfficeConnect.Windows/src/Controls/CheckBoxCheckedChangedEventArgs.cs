namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;

    /// <summary>
    /// Tells the new state of a header check box.
    /// </summary>
    public class CheckBoxCheckedChangedEventArgs : EventArgs
    {
        public CheckBoxCheckedChangedEventArgs(bool @checked)
        {
            this.Checked = @checked;
        }

        public bool Checked { get; }
    }
}
