/*
 * A Windows Forms user control that hosts a WPF FindReplaceControl inside the ElementHost that its
 * designer code creates, and hands that control its view model.
 */
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;

using System;
using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    public partial class FindReplaceTaskPaneHostControl : UserControl
    {
        public FindReplaceTaskPaneHostControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires a non-null view model. The parameterless constructor runs first to build the
        /// host. If the host's child is not a FindReplaceControl, this throws
        /// InvalidOperationException instead of leaving the control uninitialized.
        /// </summary>
        public FindReplaceTaskPaneHostControl(FindReplaceViewModel viewModel) : this()
        {
            if(viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            var findReplaceControl = elementHost.Child as FindReplaceControl;

            if(findReplaceControl != null)
            {
                findReplaceControl.Initialize(viewModel);
            }
            else
            {
                throw new InvalidOperationException("The WPF Task Pane Control is not loaded in the Element Host.");
            }
        }
    }
}
