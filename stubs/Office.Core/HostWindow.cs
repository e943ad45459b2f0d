// The native window behind an Office window's handle (Excel's application and workbook windows, Word's
// document windows), which the add-ins take as the owner of their forms and message boxes: in the
// stand-ins, a hidden WinForms window, made when its handle is first asked for.
namespace OfficeStandIn
{
    using System;
    using System.Windows.Forms;

    /// <summary>A hidden WinForms window made when <see cref="Handle"/> is first read; <see cref="Destroy"/> ends it.</summary>
    public sealed class HostWindow
    {
        private readonly Func<string> caption;
        private Form window;
        private int handle;

        public HostWindow(Func<string> caption)
        {
            this.caption = caption;
        }

        public int Handle
        {
            get
            {
                if (window == null && handle == 0)
                {
                    window = new Form { Text = caption(), ShowInTaskbar = false };
                    handle = window.Handle.ToInt32();
                }

                return handle;
            }
        }

        public void Destroy()
        {
            window?.Dispose();
            window = null;
        }
    }
}
