namespace ElvaVio.OfficeConnect.Reporting.Controller
{
	/// <summary>
	/// Options for retrieving element results from the IInstanceDataProvider
	/// </summary>
	public enum GetElementsOption
	{
		/// <summary>
		/// No preference about cache or refresh.
		/// </summary>
		None,
		/// <summary>
		/// Only return the element results if they are present in the cache.
		/// </summary>
		CachedOnly,

		/// <summary>
		/// Refresh the element results only if required, return the most current.
		/// </summary>
		LastRetrieved,

		/// <summary>
		/// Always refresh the element results before returning them.
		/// </summary>
		MostCurrent,
	}
}
