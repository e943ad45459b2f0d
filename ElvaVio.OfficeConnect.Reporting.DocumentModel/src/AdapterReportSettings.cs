using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// This object wraps an <see cref="ElvaVio.Reporting.DataAdapter.IReportSettings"/> object
	/// and its associated DataAdapter ID.
	/// </summary>
	public class AdapterReportSettings : IXmlSerializable, IDeepCloneable<AdapterReportSettings>
	{
		private const string AdapterIdAttributeName = "adapterId";

		private const string ReportSettingsElementName = "reportSettings";

		/// <summary>
		/// Data adapter node.
		/// </summary>
		public int AdapterId { get; private set; }

		/// <summary>
		/// Report settings.
		/// </summary>
		public IReportSettings ReportSettings { get; private set; }

		/// <summary>
		/// Parameterless constructor used by XML deserialization and DeepClone; AdapterId stays 0
		/// and ReportSettings null until ReadXml or the initializer sets them.
		/// </summary>
		public AdapterReportSettings()
		{
		}

		/// <summary>Constructor.</summary>
		/// <param name="adapterId">Must be a valid data adapter ID; used to create specific subclasses of `IReportSettings`.</param>
		/// <param name="reportSettings">Must not be null.</param>
		public AdapterReportSettings(int adapterId, IReportSettings reportSettings) : this()
		{
			AdapterId = adapterId;
			ReportSettings = reportSettings ?? throw new ArgumentNullException(nameof(reportSettings));
		}

		public XmlSchema GetSchema()
		{
			// In WCF SOAP serialization, if no schema is specified, all public fields/properties are serialized
			// using their XmlSerializer attribute names. If set to null, they are serialized without
			// a name attribute.
			// For our own xml serialization we don't care, so we return null.
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			reader.MoveToContent();
			// The adapter id must be read before descending into children, because it selects
			// which IReportSettings subclass is created for the reportSettings element.
			AdapterId = reader.GetAttributeValue<int>(AdapterIdAttributeName);

			// An empty element has no end tag, so ReadStartElement and ReadEndElement would fail;
			// Skip consumes it and leaves ReportSettings unchanged.
			if (reader.IsEmptyElement)
			{
				reader.Skip();
				return;
			}

			reader.ReadStartElement();

			// Stopping on None as well as EndElement keeps a truncated document from looping
			// forever.
			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Skip();
					continue;
				}

				switch (reader.LocalName)
				{
					case ReportSettingsElementName:
						// A new settings instance is created per element, so a repeated
						// reportSettings element replaces the earlier one.
						var reportSettings = DataAdapter.GetReportSettings(AdapterId);
						reportSettings.ReadXml(reader);
						ReportSettings = reportSettings;
						// The settings read only their attributes, so the element itself is still
						// to be consumed.
						reader.Skip();
						break;
					default:
						reader.Skip();
						break;
				}

				// After the child reader or Skip, the reader is moved to the next content node
				// before the loop checks the type again.
				reader.MoveToContent();
			}

			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// The attribute is written on the already open wrapper element, so this must come
			// before any child element is started.
			writer.WriteAttributeString(AdapterIdAttributeName, XmlConvert.ToString(AdapterId));
			writer.WriteStartElement(ReportSettingsElementName);
			// A null ReportSettings still writes an empty reportSettings element, which ReadXml
			// then hands to a fresh settings object.
			ReportSettings?.WriteXml(writer);
			writer.WriteEndElement();
		}


		/// <inheritdoc />
		public AdapterReportSettings DeepClone()
		{
			// The settings object is deep cloned so edits to the copy never reach the original;
			// AdapterId is a value and is copied directly.
			return new AdapterReportSettings
			{
				AdapterId = this.AdapterId,
				ReportSettings = this.ReportSettings?.DeepClone()
			};
		}
	}
}
