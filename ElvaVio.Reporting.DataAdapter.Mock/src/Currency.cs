/*
 * Currency element that rejects a null id or a null or empty name; label lookups return Name or
 * Description, and an empty string for any other label id.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class Currency : ReportElement
	{
		/// <summary>
		/// Delegates to the three-argument constructor with a null description, so the checks there
		/// still apply.
		/// </summary>
		public Currency(MockReportElementIdentity id, string name)
			: this(id, name, null)
		{
		}

		public Currency(MockReportElementIdentity id, string name, string description)
			: base(id, name, description)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}

			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("Value can't be null or empty.", "name");
			}
		}

		public override string GetLabelValue(int labelId)
		{
			switch (labelId)
			{
				case NameLabelId:
					return Name;
				case DescriptionLabelId:
					return Description;
			}
			return String.Empty;
		}
	}
}
