/*
 * Supplies six fixed level elements, Level1 to Level6, each keyed "1" and given an order through
 * NextOrder in the order added. MockDataAdapter.CreateHierarchyResult collects every descendant of
 * the level type node and maps each one to the single currency, so these six become the
 * organization hierarchy entries. Caching is disabled, and a session test connection yields none.
 */
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    class LevelsProvider : ReportElementProvider<MockReportElementDescriptor>
    {
        public LevelsProvider(ICredential credential, ConnectionInfo connectionInfo, int apiCallOrder = 0)
            : base(credential, connectionInfo, apiCallOrder)
        { }

        protected override string CreateCacheKeyFromConnectionInfo()
        {
            return null;
        }

        protected override bool CacheThisDataInstance(DataInstance dataInstance)
        {
            return false;
        }

        protected override void AddElementsInternal(DataInstance dataInstance, ReportElementResult result)
        {
            if (this.IsSessionTestConnection)
            {
                return;
            }

            // Only the type code changes while the key stays "1". CreateHierarchyResult builds its
            // dictionary keys from each element's Id and type, and ToDictionary throws on any
            // repeated key.
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Level, "Level1"), "1",this.NextOrder)) { DisplayName = "Level 1" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Level, "Level2"), "1",this.NextOrder)) { DisplayName = "Level 2" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Level, "Level3"), "1",this.NextOrder)) { DisplayName = "Level 3" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Level, "Level4"), "1",this.NextOrder)) { DisplayName = "Level 4" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Level, "Level5"), "1",this.NextOrder)) { DisplayName = "Level 5" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Level, "Level6"), "1",this.NextOrder)) { DisplayName = "Level 6" });
        }
    }
}
