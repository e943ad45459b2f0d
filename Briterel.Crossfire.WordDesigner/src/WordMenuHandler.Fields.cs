namespace Briterel.Crossfire.WordDesigner
{
	public partial class WordMenuHandler
	{
		/// <summary>
		/// The add-in whose login state the ribbon callbacks read and change.
		/// </summary>
		private readonly ThisAddIn addIn;

		/// <summary>
		/// The Word design application, taken from the controller on first use.
		/// </summary>
		private WordDesignApplication designApplication;
	}
}
