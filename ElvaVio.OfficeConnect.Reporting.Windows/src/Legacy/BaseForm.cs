/*
 * Shows a WinForms dialog owned by the active form, or else by a process-wide owner kept in a
 * static property. When the owner form's thread differs from the caller's, the call is moved onto
 * the owner's thread.
 */
using System;
using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    public class BaseForm : Form
    {
        /// <summary>
        /// This hides rather than overrides the base method, so the owner logic runs only when the
        /// call is made through a BaseForm reference.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            IWin32Window owner = Form.ActiveForm ?? OwnerWindow;

            if (owner != null)
            {
                Form ownerForm = owner as Form;

                if (ownerForm != null && ownerForm.InvokeRequired)
                {
                    DialogResult result = DialogResult.Cancel;

                    ownerForm.Invoke(
                        new Action(() =>
                        {
                            result = base.ShowDialog(owner);
                        }));

                    return result;
                }
                else
                {
                    return base.ShowDialog(owner);
                }
            }
            
            return base.ShowDialog();
        }

        public static IWin32Window OwnerWindow { get; set; }
    }
}
