/*
 * Dimension element with an overridable IsType flag; constructors reject a null id or a null or
 * empty name, and label lookups return Name, Description or an empty string for other ids.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class Dimension : ReportElement
	{
		/// <summary>
		/// Defaults to true; only the constructors taking an isType argument change it, so the
		/// other two always produce elements reporting IsType as true.
		/// </summary>
		private bool isType = true;

		public override bool IsType
		{
			get { return this.isType; }
		}

		public Dimension(MockReportElementIdentity id, string name)
			: this(id, name, null)
		{
		}

		/// <summary>
		/// Passes a null description through to the four-argument constructor, which runs the same
		/// id and name checks.
		/// </summary>
		public Dimension(MockReportElementIdentity id, string name, bool isType)
			: this(id, name, null, isType)
		{
		}

		public Dimension(MockReportElementIdentity id, string name, string description)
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

		public Dimension(MockReportElementIdentity id, string name, string description, bool isType)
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

			this.isType = isType;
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
