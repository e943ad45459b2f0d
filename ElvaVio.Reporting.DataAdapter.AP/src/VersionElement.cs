using ElvaVio.Planning.Client;
using APVersion = ElvaVio.Planning.Client.Version;
using ElvaVio.Common;
using System;

namespace ElvaVio.Reporting.DataAdapter.AP
{
	/// <summary>
	/// An element in the planning version hierarchy.
	/// </summary>
	public class VersionElement : PlanningElement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VersionElement"/> class.
		/// </summary>
		/// <param name="responseVersion">An API version.</param>
		public VersionElement(APVersion responseVersion) 
			: base(GeneralUtility.CheckNotNull(responseVersion, "responseVersion").Id.ParseAsInt(), PlanningElementType.VersionElementType, responseVersion.Name, responseVersion.Description)
		{
			if (responseVersion == null) { throw new ArgumentNullException("responseVersion"); }
			// A version must have a non-empty name, or construction fails.
			if (string.IsNullOrEmpty(responseVersion.Name)) { throw new ArgumentException("Value's name can't be null or empty.", "responseVersion"); }

			// Taken from the API flag. VersionProvider may later set it when no version in the
			// tree is flagged.
			this.IsDefault = responseVersion.IsDefaultVersion;
		}
	}
}
