/*
 * Account element that rejects a null id or a null or empty name, and answers label lookups from
 * its stored Name and Description. Both checks run after the base constructor, since the base call
 * executes first.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class Account : ReportElement
	{
		public Account(MockReportElementIdentity id, string name)
			: this(id, name, null)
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

		public Account(MockReportElementIdentity id, string name, string description)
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

		/// <summary>
		/// Name and description label ids map to the stored values; any other id yields an empty
		/// string rather than an exception.
		/// </summary>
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
