/*
 * Builds the custom dimensions tree from an XML resource embedded in the assembly. GetElementTree
 * picks the resource by connection and roots it in a Custom Dimensions group; AddDimensionNode
 * turns each dimension element into a Dimension with its own element type, and
 * AddDimensionValueNode walks nested dimensionValue elements recursively, building one
 * DimensionValue each through GetDimensionValue. Every value under a dimension shares that
 * dimension's element type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class DimensionsProvider : ReportElementProvider
	{
		private const string DimensionXmlElement = "dimension";
		private const string DimensionValueXmlElement = "dimensionValue";
		private const string DimensionsXmlElement = "dimensions";
		/// <summary>
		/// Used as the element id of every Dimension, so dimensions differ only by their type
		/// identity, which carries the id read from XML.
		/// </summary>
		private const int DimensionTypeId = 0;

		public override int SortOrder { get; }

		public DimensionsProvider(ICredential credential, ConnectionInfo connectionInfo, int sortOrder)
			: base(credential, connectionInfo)
		{
			if (credential == null)
			{
				throw new ArgumentNullException("credential");
			}

			if (connectionInfo == null)
			{
				throw new ArgumentNullException("connectionInfo");
			}

			SortOrder = sortOrder;
		}

		public override ReportElementNode GetElementTree(DataInstance dataInstance)
		{
			// load the embedded dimensions XML resource
			string fileName = MockUtilities.IsNonUniqueTestConnection(this.ConnectionInfo)
								  ? "DimensionsWithAccount.xml"
								  : "Dimensions.xml";
			// The resource name is the namespace prefix plus the chosen file name, so renaming
			// either the file or the namespace changes what is looked up.
			var document = XDocument.Load(GetType().Assembly.GetManifestResourceStream("ElvaVio.Reporting.DataAdapter.Mock." + fileName));
			
			// create a node for Dimensions
			ReportElementNode dimensionNode = new ReportElementNode(new ReportElementGroup(new MockReportElementGroupIdentity(DimensionsXmlElement), "Custom Dimensions"));
			// Single requires exactly one dimensions element anywhere in the document and throws
			// otherwise.
			AddDimensionNode(document.Descendants(DimensionsXmlElement).Single(), dimensionNode);

			return dimensionNode;
		}

		private void AddDimensionNode(XElement dimensionsXml, ReportElementNode reportElementTree)
		{
			foreach (var dimensionXml in dimensionsXml.Elements(DimensionXmlElement))
			{
				int id = int.Parse(dimensionXml.Attribute("id").Value, CultureInfo.InvariantCulture);
				var name = dimensionXml.Attribute("name").Value;
				// isRestricted is optional and defaults to false; it marks the type and is passed
				// on as isDefault for the dimension's first level of values.
				var isRestricted = dimensionXml.GetAttributeValue("isRestricted", false);

				var reportElementType = new MockReportElementType(new MockReportElementTypeIdentity(EntityType.Dimension, id), name, isRestricted);

				// Create and add dimension node
				var reportElement = new Dimension(new MockReportElementIdentity(DimensionTypeId, reportElementType), name);
				var currentNode = reportElementTree.AppendChild(reportElement);
				AddDimensionValueNode(dimensionXml, currentNode, reportElementType, isRestricted);
			}
		}

		private void AddDimensionValueNode(XElement dimensionXml, ReportElementNode reportElementTree, ReportElementType reportElementType,
			bool isDefault = false)
		{
			// Check if there is no descendant dimension value node
			if (!dimensionXml.HasElements)
			{
				return;
			}

			foreach (var dimensionValueXml in dimensionXml.Elements(DimensionValueXmlElement))
			{
				// Create and add dimension value node
				var currentNode = reportElementTree.AppendChild(GetDimensionValue(dimensionValueXml, reportElementType, isDefault));
				// The recursive call omits isDefault, so only values directly under a dimension
				// can be marked default; deeper values keep false.
				AddDimensionValueNode(dimensionValueXml, currentNode, reportElementType);
			}
		}

		private static DimensionValue GetDimensionValue (XElement dimensionValueXml, ReportElementType elementType, bool isDefault)
		{
			int id = int.Parse(dimensionValueXml.Attribute("id").Value, CultureInfo.InvariantCulture);
			// The display name comes from the code attribute; a missing id or code attribute, or
			// an id that isn't an integer, throws.
			var name = dimensionValueXml.Attribute("code").Value;

			return new DimensionValue(new MockReportElementIdentity(id, elementType), name)
			{
				IsDefault = isDefault
			};
		}
	}
}
