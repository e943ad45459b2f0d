/*
 * Supplies three fixed dimension elements, Products, Customers and Channels. They share the key
 * "10" and are told apart only by their type codes. Caching is disabled, and a session test
 * connection gets no elements.
 */
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    class DimensionsProvider : ReportElementProvider<MockReportElementDescriptor>
    {
        public DimensionsProvider(ICredential credential, ConnectionInfo connectionInfo, int apiCallOrder = 0)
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

            // NextOrder is read once per element, in the order listed, so the three identities
            // receive their order values in that sequence.
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Dimension, "prd"), "10",this.NextOrder)) { DisplayName = "Products" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Dimension, "cust"), "10",this.NextOrder)) { DisplayName = "Customers" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Dimension, "ch"), "10",this.NextOrder)) { DisplayName = "Channels" });
        }
    }
}
