using System;
using System.Windows;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using WinFormsHost = System.Windows.Forms.Integration.ElementHost;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    /// <summary>
    /// This is a windows forms control that is able to host a WPF control for the WPF-based
    /// task pane of the reporting add-in.  It is a slighly modified version of the automatically
    /// generated template from Visual Studio and has all of the WPF-related control features
    /// preconfigured.
    /// </summary>
    public partial class TaskPaneHostControl : UserControl
    {
        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="taskPaneViewModel">
        /// The task pane view model to use for setting the ViewModel of the hosted
        /// WPF UserControl
        /// </param>
        public TaskPaneHostControl(TaskPaneViewModel taskPaneViewModel)
        {
            // Checked before InitializeComponent so a null view model fails without building any
            // controls.
            if (taskPaneViewModel == null)
            {
                throw new ArgumentNullException(nameof(taskPaneViewModel));
            }

            InitializeComponent();

            // Child is only set by InitializeComponent, so this check must follow it. If the
            // designer stops assigning a TaskPaneControl, construction fails instead of leaving
            // the pane unbound.
            if (TaskPaneControlHost.Child is TaskPaneControl taskPaneControl)
            {
                // Bindings in the hosted WPF pane resolve against this view model.
                taskPaneControl.DataContext = taskPaneViewModel;
            }
            else
            {
                throw new InvalidOperationException("The WPF Task Pane Control is not loaded in the Element Host.");
            }
        }
    }
}
