namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// Type of level at which a report group is being applied.
	/// </summary>
	public enum ReportGroupApplyType
	{
		/// <summary>
		/// An immediate child of a selected element.
		/// </summary>
		ImmediateChildren,
	
		/// <summary>
		/// A sibling of a selected element.
		/// </summary>
		Siblings
	}
}
