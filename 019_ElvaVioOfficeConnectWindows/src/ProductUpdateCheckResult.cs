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
		CriticalError
	}
}
