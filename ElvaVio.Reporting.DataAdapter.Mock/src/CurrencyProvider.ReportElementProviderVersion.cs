/*
 * Supplies four fixed currency elements, EUR, GBP, USD and JPY, all keyed "1" and told apart by
 * type code. EUR and GBP are Normal, USD is Calculated and JPY is NotRelevant. Like the other
 * providers here, it disables caching and adds nothing on a session test connection.
 */
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    class CurrencyProvider : ReportElementProvider<MockReportElementDescriptor>
    {
        public CurrencyProvider(ICredential credential, ConnectionInfo connectionInfo, int apiCallOrder = 0)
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

            // Order matters: MockDataAdapter.CreateHierarchyResult takes the first child under the
            // currency type node as the currency for every level.
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Currency, "eur"), "1"), MockReportElementState.Normal) { DisplayName = "EUR" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Currency, "gbp"), "1"), MockReportElementState.Normal) { DisplayName = "GBP" });
            // No NextOrder is passed for currencies, unlike in the dimension and level providers.
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Currency, "usd"), "1"), MockReportElementState.Calculated) { DisplayName = "USD" });
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Currency, "jpy"), "1"), MockReportElementState.NotRelevant) { DisplayName = "JPY" });
        }
    }
}
