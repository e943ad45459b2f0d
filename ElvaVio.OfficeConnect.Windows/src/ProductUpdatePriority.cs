namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Normal is declared first, so it is the default value, even though it ranks between Low and
	/// High.
	/// </summary>
	public enum ProductUpdatePriority
	{
		Normal,
		Low,
		High,
		/// <summary>
		/// The priority of an ordinary update; the definition leaves it out of its XML.
		/// </summary>
		Recommended = Normal
	}
}
