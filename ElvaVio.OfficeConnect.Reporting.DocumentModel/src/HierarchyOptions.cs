using System;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Identifies some hierarchy options when pulling data from data adapter
	/// </summary>
	public class HierarchyOptions
	{
		/// <summary>
		/// Specifies how the serve will determine the depth of the data it returns
		/// </summary>
		public HierarchyType Type { get; }

		/// <summary>
		/// Used in combination with the `Type` property.  The recommended value for this property is `1` (i.e. if the `Type` property is `TopLevel` then `Depth` _should_ be `1`; if the `Type` property is `ExpandAll` then `Depth` _should_ be `0`).
		/// -  If `Type` is `ExpandToLevel`
		///    -  If 0 is passed, an exception will be returned from the server
		///    -  Positive integer values will indicate how many levels to expand the tree structure of the returned data
		/// - If `ExpandBaseSegment` is used, additional levels to expand the specified base segment
		/// </summary>
		public int Depth { get; }

		/// <summary>
		/// Indicates whether or not to expand the base segment after expanding the hierarchy
		/// </summary>
		public bool ExpandAfter { get; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="depth"></param>
		/// <param name="expandAfter"></param>
		public HierarchyOptions(HierarchyType type, int depth, bool expandAfter)
		{
			// Zero depth is rejected only for ExpandToLevel; negative depths are not checked.
			if (type == HierarchyType.ExpandToLevel && depth == 0)
				throw new ArgumentException(@"ExpandToLevel can't be used with 0 depth.", nameof(depth));

			Type = type;
			Depth = depth;
			ExpandAfter = expandAfter;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="expandAfter"></param>
		public HierarchyOptions(HierarchyType type, bool expandAfter) : this(type, 0, expandAfter)
		{
		}

		/// <summary>
		/// Makes a copy of the current object
		/// </summary>
		public HierarchyOptions DeepClone() => new HierarchyOptions(Type, Depth, ExpandAfter);
	}
}
