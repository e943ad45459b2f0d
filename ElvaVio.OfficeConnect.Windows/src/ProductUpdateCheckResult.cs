namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Outcome of an update check. Error and CriticalError are separate values, so callers can
	/// treat them differently.
	/// </summary>
	public enum ProductUpdateCheckResult
	{
		NoUpdate,
		UpdateCheckSkipped,
		UpdateAvailable,
		Error,
		CriticalError,
		// The names the update clients read: the check was not due yet, or it failed in a way that
		// stops the use of the updater.
		ScheduledNewUpdateCheckUnnecessary = UpdateCheckSkipped,
		ErrorWebException = CriticalError
	}
}
