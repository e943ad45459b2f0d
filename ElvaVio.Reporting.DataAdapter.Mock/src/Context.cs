/*
 * Context element whose description is always the empty string; only a null id is rejected, and
 * label lookups return Name, Description or an empty string for unknown ids.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class Context : ReportElement
	{
		public Context(ReportElementIdentity id, string name)
			: base(id, name, String.Empty)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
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
