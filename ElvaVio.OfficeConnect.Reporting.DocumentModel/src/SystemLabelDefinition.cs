/*
 * Wraps a system label in a label definition. Assigning the label through the private Label setter
 * keeps Id and the localized DisplayText in step with it. XML stores only the numeric id
 * attribute, and equality and hashing rest on the label value alone.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Holds the definition of a system label.
	/// </summary>
	public class SystemLabelDefinition : LabelDefinition
	{
		private const string IdAttributeName = "id";

		private SystemLabel label;

		/// <inheritdoc />
		public override LabelType LabelType => LabelType.System;

		/// <summary>
		/// Gets the system label.
		/// </summary>
		public SystemLabel Label
		{
			get => this.label;
			private set
			{
				// Every assignment passes through here, so Id (the label's enum value cast to int)
				// and DisplayText always match the current label.
				this.label = value;
				Id = (int)this.label;
				DisplayText = GetDisplayText(this.Label);
			}
		}

		/// <summary>
		/// Gets the display text.
		/// </summary>
		public string DisplayText { get; private set; }

		/// <summary>
		/// Leaves the label, Id and DisplayText unset; ReadXml fills them by assigning Label.
		/// </summary>
		internal SystemLabelDefinition()
		{
		}

		/// <summary>
		/// Creates a new instance of the SystemLabelDefinition class.
		/// </summary>
		/// <param name="label">
		/// The label.
		/// </param>
		public SystemLabelDefinition(SystemLabel label)
		{
			this.Label = label;
		}

		#region ILabelSerializable implementation

		/// <inheritdoc />
		public override XmlSchema GetSchema() => null;

		/// <inheritdoc />
		public override void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			// XNode.ReadFrom consumes the whole current element and moves the reader past it, so
			// no separate skip or end-tag read is needed.
			var element = XNode.ReadFrom(reader) as XElement;
			this.Label = element.GetAttributeValue<SystemLabel>(IdAttributeName);
		}

		/// <inheritdoc />
		public override void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// DisplayText is not written; it is rebuilt from the label when read back.
			writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(this.Id));
		}

		/// <inheritdoc />
		public override bool Equals(LabelDefinition other)
		{
			// A null or non-system other gives a mismatched LabelType, so the result is false.
			return this.LabelType == other?.LabelType && this.Label == (other as SystemLabelDefinition)?.Label;
		}

		/// <inheritdoc />
		protected override int GetHashCodeInternal()
		{
			// Uses only the label value, matching what Equals compares.
			return (int)this.label;
		}

		private static string GetDisplayText(SystemLabel label)
		{
			switch (label)
			{
				case SystemLabel.SystemDate:
					return Strings.SystemDate;
				case SystemLabel.SystemTime:
					return Strings.SystemTime;
				case SystemLabel.LastRefreshDate:
					return Strings.LastRefreshDate;
				case SystemLabel.LastRefreshTime:
					return Strings.LastRefreshTime;
				case SystemLabel.ReportingDate:
					return Strings.ReportingDate;
				case SystemLabel.CreationDate:
					return Strings.CreationDate;
				case SystemLabel.CreationTime:
					return Strings.CreationTime;
				case SystemLabel.LastModifiedDate:
					return Strings.LastModifiedDate;
				case SystemLabel.LastModifiedTime:
					return Strings.LastModifiedTime;
				case SystemLabel.BookName:
					return Strings.BookName;
				case SystemLabel.ReportingDateShort:
					return Strings.ReportingDateShort;
				case SystemLabel.ReportingDateLong:
					return Strings.ReportingDateLong;
				case SystemLabel.Rounding:
					return Strings.Magnitude;
				case SystemLabel.RepeatingReportElement:
					return Strings.RepeatingReportElement;
				// Labels without a case get an empty display text instead of an exception.
				default:
					return string.Empty;
			}
		}
	}
}
#endregion
