/*
 * Reads and writes the update description document, whose root element is updateInfo, through
 * XmlSerializer using the class's own IXmlSerializable code. Create hands a stream to the
 * serializer, which calls ReadXml to fill the private setters from named child elements. WriteXml
 * does the reverse but leaves out some elements that hold default values. Format errors in the
 * document make Create log and return null instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Windows
{
	[XmlRoot("updateInfo")]
	public class ProductUpdateDefinition : IXmlSerializable
	{
		const string VersionElementName = "version";
		const string UserPackageLocationElementName = "userPackageRelativeLocation";
		const string MachinePackageLocationElementName = "machinePackageRelativeLocation";
		const string PriorityElementName = "priority";
		const string DowngradeElementName = "isDowngrade";
		const string AllowedPostponementElementName = "allowedPostponement";
		const string MaxPostponementElementName = "maxPostponement";
		const string ReleaseDateElementName = "releaseDate";
		const string MayRequireRestartElementName = "mayRequireRestart";

		public Version Version { get; private set; }
		public string UserPackageRelativeLocation { get; private set; }
		public string MachinePackageRelativeLocation { get; private set; }
		public ProductUpdatePriority Priority { get; private set; }
		public bool IsDowngrade { get; private set; }
		public int AllowedPostponement { get; private set; }
		public int MaxPostponement { get; private set; }
		public DateTime ReleaseDate { get; private set; }
		public bool MayRequireRestart { get; private set; }

		private ProductUpdateDefinition() { }

		/// <summary>
		/// The serializer wraps errors raised in ReadXml in InvalidOperationException. Only those
		/// with an XmlFormatException or XmlException inside are logged and turned into null, so
		/// callers must check the result; other failures propagate.
		/// </summary>
		internal static ProductUpdateDefinition Create(Stream stream)
		{
			if(stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			try
			{
				var deserializer = new XmlSerializer(typeof(ProductUpdateDefinition));

				return deserializer.Deserialize(stream) as ProductUpdateDefinition;
			}
			catch (InvalidOperationException ex) when (ex.InnerException is XmlFormatException || ex.InnerException is System.Xml.XmlException)
			{
				Logger.LogException(ex, "The product update definition is invalid.");
			}

			return null;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// ReadFrom loads the whole element into a tree and leaves the reader positioned after
			// it.
			var element = XNode.ReadFrom(reader) as XElement;
			element.AssertName("updateInfo");
			try
			{
				// new Version needs two to four dotted numbers, such as 2.1.0.5. Its
				// ArgumentException, for example for "2", is rethrown as XmlFormatException so
				// Create reports an invalid definition.
				Version = new Version(element.GetElement(VersionElementName).Value);
			}
			catch (ArgumentException ex)
			{
				throw new XmlFormatException("The value for version was not in an acceptable format.", ex);
			}

			UserPackageRelativeLocation = element.GetElement(UserPackageLocationElementName).Value;
			MachinePackageRelativeLocation = element.GetElement(MachinePackageLocationElementName).Value;
			Priority = element.GetElementValue<ProductUpdatePriority>(PriorityElementName);
			IsDowngrade = element.GetElementValue<bool>(DowngradeElementName);
			AllowedPostponement = element.GetElementValue<int>(AllowedPostponementElementName);
			// Values read here become local time, and WriteXml turns them back into UTC. For
			// example, 14:00 local on a UTC+2 machine is written as 12:00 UTC.
			ReleaseDate = element.GetElementValue<DateTime>(ReleaseDateElementName).ToLocalTime();
			MaxPostponement = element.GetElementValue<int>(MaxPostponementElementName);
			MayRequireRestart = element.GetElementValue<bool>(MayRequireRestartElementName);
		}

		/// <summary>
		/// Writes only the child elements, because the serializer supplies the root. Version must
		/// be non-null here.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			writer.WriteElementString(VersionElementName, this.Version.ToString());
			writer.WriteElementString(UserPackageLocationElementName, this.UserPackageRelativeLocation);
			writer.WriteElementString(MachinePackageLocationElementName, this.MachinePackageRelativeLocation);
			// Priority is written only when it isn't Recommended, and the two flags only when
			// true, so default values produce no element.
			if (Priority != ProductUpdatePriority.Recommended)
			{
				writer.WriteElementString(PriorityElementName, Priority.ToString());
			}
			if (IsDowngrade)
			{
				writer.WriteElementString(DowngradeElementName, XmlConvert.ToString(IsDowngrade));
			}
			writer.WriteElementString(AllowedPostponementElementName, XmlConvert.ToString(AllowedPostponement));
			writer.WriteElementString(MaxPostponementElementName, XmlConvert.ToString(MaxPostponement));
			writer.WriteElementString(ReleaseDateElementName, XmlConvert.ToString(ReleaseDate.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));
			if (MayRequireRestart)
			{
				writer.WriteElementString(MayRequireRestartElementName, XmlConvert.ToString(MayRequireRestart));
			}
		}
	}
}
