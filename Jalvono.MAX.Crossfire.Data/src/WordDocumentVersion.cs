namespace Jalvono.MAX.Crossfire.Data
{
	internal static class WordDocumentVersion
	{
		#region ~This is the canonical "latest" version location for 
		#region ~Crossfire Word (I do not recommend duplicating them)

		/// <summary>
		/// WordDocumentData reads these values, so raising the version here moves older saved
		/// documents off the latest version.
		/// </summary>
		public const int LatestVersion = 14;
		public const int LatestRevision = 0;

		/* FYI
		 *
		 * The reason this is here is so that there is only 
		 * one spot where we need to update the "latest version" 
		 * in the code base. 
		 */

		#endregion
		#endregion
	}
}
