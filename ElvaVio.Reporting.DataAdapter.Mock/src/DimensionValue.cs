/*
 * Dimension value element; both constructors reject a null id or a null or empty name.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class DimensionValue : ReportElement
	{
		/// <summary>
		/// Passes a null description straight to the base constructor.
		/// </summary>
		public DimensionValue(MockReportElementIdentity id, string name)
			: base(id, name, null)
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

		public DimensionValue(MockReportElementIdentity id, string name, string description)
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
		/// Only the name label is answered here; every other label id, including the description,
		/// goes to the base class implementation.
		/// </summary>
		public override string GetLabelValue(int labelId)
		{
			if (labelId == ReportElement.NameLabelId)
			{
				return Name;
			}
			return base.GetLabelValue(labelId);
		}
	}
}
