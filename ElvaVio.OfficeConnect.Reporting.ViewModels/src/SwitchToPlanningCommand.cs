namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	/// <summary>
	/// The task pane's switch to the planning pane. The planning add-in is not part of this
	/// program, so there is no pane to switch to and the command stays disabled.
	/// </summary>
	public class SwitchToPlanningCommand : BaseCommand
	{
		protected override bool CanExecuteInternal(object parameter)
		{
			return false;
		}

		protected override void ExecuteInternal(object parameter)
		{
		}
	}
}
