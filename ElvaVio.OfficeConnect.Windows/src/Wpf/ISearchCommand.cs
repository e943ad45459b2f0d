namespace ElvaVio.OfficeConnect.Windows.Wpf
{
	using ElvaVio.OfficeConnect.Common;

	/// <summary>
	/// Implement the matching rule for searching UI elements.
	/// </summary>
	public interface ISearchCommand
	{
		/// <summary>
		/// Gets a value indicating whether the current node matches the search conditions.
		/// </summary>
		/// <param name="item">A TreeItem object to use for matching.</param>
		/// <returns>true if the matching node found, false otherwise.</returns>
		bool Match(TreeItem item);
	}
}
