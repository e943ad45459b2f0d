namespace Jalvono.MAX.Crossfire.DesignerControls
{
    using System.Windows.Forms;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;

    /// <summary>
    /// A singleton for managing the controls hosted in the custom task panes.
    /// </summary>
    public class ControlsInteractionManager : ControlsInteractionManager<ControlsInteractionManager, UserControl>
    {
        /// <summary>
        /// Selects the review tab of the task pane.
        /// </summary>
        public override void SelectFolioReviewTab()
        {
            // The call is a no-op while no task pane view model exists, for example before a pane
            // has been created.
            if (TaskPaneViewModel != null)
            {
                TaskPaneViewModel.SelectedTab = TaskPaneTab.Review;
            }
        }
    }
}
