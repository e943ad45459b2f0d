/*
 * Builds a report element tree of organization levels from an XML resource embedded in this
 * assembly. GetElementTree loads the resource and creates a root node grouped under the shared
 * Level type. It then hands the first level element to AddNode, which appends it and recurses
 * through the nested level elements, turning each into a Level via GetLevelFromXml. Only the top
 * level node is marked as the default.
 */
using ElvaVio.Connection;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// A data provider for Level data.
    /// </summary>
    public class LevelsProvider : ReportElementProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LevelsProvider"/> class.
        /// </summary>
        /// <param name="credential">The credential to connect to the service.</param>
		/// <param name="connectionInfo">The connection info to connect to the service.</param>
        /// <param name="sortOrder">The order in which this provider is sorted.</param>
        public LevelsProvider(ICredential credential, ConnectionInfo connectionInfo, int sortOrder) : base(credential, connectionInfo)
        {
			
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }
            SortOrder = sortOrder;
        }

        /// <summary>
        /// Created once and shared by every level built here; its identity (Level, 2) matches the
        /// type HierarchyResult reports for organization hierarchy elements.
        /// </summary>
        private static readonly Lazy<MockReportElementType> levelType = new Lazy<MockReportElementType>(
            () => new MockReportElementType(new MockReportElementTypeIdentity(EntityType.Level, 2), "Level"));

        /// <inheritdoc />
        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            var xml = XDocument.Load(GetType().Assembly.GetManifestResourceStream("ElvaVio.Reporting.DataAdapter.Mock.Levels.xml"));
            var result = new ReportElementNode(new ReportElementTypeGroup(levelType.Value.Id, "Levels"));
            // Only the first level element in document order, and the levels nested inside it,
            // become part of the tree.
            AddNode(xml.Descendants("level").First(), result, true);
            (result.FirstChild.Value as ReportElement).IsDefault = true;
            return result;
        }

        private void AddNode(XElement levelXml, ReportElementNode reportElementTree, bool isDefault = false)
        {
            // isDefault is passed only from GetElementTree; the recursive calls below use the
            // false default, so child levels are never marked default.
            var parentNode = reportElementTree.AppendChild(GetLevelFromXml(levelXml, isDefault));
            if (!levelXml.HasElements)
            {
                return;
            }
            foreach (var level in levelXml.Elements("level"))
            {
                AddNode(level, parentNode);
            }
        }

        private static Level GetLevelFromXml(XElement levelXml, bool isDefault)
        {
            // A missing id or name attribute, or an id that is not an integer, makes this throw.
            var id = int.Parse(levelXml.Attribute("id").Value, CultureInfo.InvariantCulture);
            var name = levelXml.Attribute("name").Value;
            return new Level(new MockReportElementIdentity(id, levelType.Value), name) { IsDefault = isDefault };
        }

        /// <inheritdoc/>
        public override int SortOrder { get; }
    }
}
