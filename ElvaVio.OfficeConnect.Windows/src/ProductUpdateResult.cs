namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Outcome of applying an update. None is the default value and means nothing was attempted.
	/// </summary>
	public enum ProductUpdateResult
	{
		None,
		Updating,
		Postponed,
		Failed,
		Canceled,
		Error,
		// The names the update clients read: the updater was started and downloads the update, or
		// the update was not installed (only a mandatory update's skip is reported this way).
		DownloadingUpdate = Updating,
		DownloadSkippedOrCancelled = Canceled
	}
}
