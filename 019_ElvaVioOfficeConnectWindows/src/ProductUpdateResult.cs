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
		Error
	}
}
