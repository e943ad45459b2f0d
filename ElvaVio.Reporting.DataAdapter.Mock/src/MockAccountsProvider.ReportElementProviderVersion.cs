/*
 * Builds the account elements plus one account group, "My Group". The connection's data source
 * picks between two shapes. On a session test connection nothing is added. On a non-unique test
 * connection, the first four accounts pass true as a second constructor argument, and three extra
 * accounts follow the group; they reuse earlier identities and all carry the same display name.
 * The group collects its members by searching result.ReportElements for matching identities, so it
 * must be built after those elements are added.
 */
using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    class MockAccountsProvider : ReportElementProvider<MockReportElementDescriptor>
    {
        public MockAccountsProvider(ICredential credential, ConnectionInfo connectionInfo, int apiCallOrder = 0)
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
            // The session test check comes first, so a connection that matched both test prefixes
            // would still get no accounts.
            if (this.IsSessionTestConnection)
            {
                return;
            }

            if (this.IsNonUniqueTestConnection)
            {
                // The same type/key pairs are used in both branches; here every one of the four
                // also passes true.
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "1",this.NextOrder), true) { DisplayName = "Income Statement" });
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "bs"), "1",this.NextOrder), true) { DisplayName = "Balance Sheet" });
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "2",this.NextOrder), true) { DisplayName = "Revenue" });
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "exp"), "2",this.NextOrder), true) { DisplayName = "Expenses" });
            }
            else
            {
                // In this branch only "Income Statement" passes true; the next three use the
                // one-argument constructor.
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "1",this.NextOrder), true) { DisplayName = "Income Statement" });
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "bs"), "1",this.NextOrder)) { DisplayName = "Balance Sheet" });
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "2",this.NextOrder)) { DisplayName = "Revenue" });
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "exp"), "2",this.NextOrder)) { DisplayName = "Expenses" });
            }

            // Added in both branches, after the first four and before the group, so it takes the
            // fifth NextOrder read.
            AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "3",this.NextOrder)) { DisplayName = "Income" });
           
            // The group identity also reads NextOrder, so the group takes its place in the same
            // ordering sequence as the elements.
            var accountGroup = new MockReportElementGroup(new MockReportElementGroupIdentity(new ReportElementGroupTypeIdentity(ElementUsage.Account), "1",this.NextOrder)) { DisplayName = "My Group" };

            if (this.IsNonUniqueTestConnection)
            {
                // The literal orders 1 and 4 are the positions at which in/1 and exp/2 were added
                // above, first and fourth.
                accountGroup.MemberIds.AddRange(result.ReportElements.Where(element => element.Id.Equals(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "1", 1))));
                accountGroup.MemberIds.AddRange(result.ReportElements.Where(element => element.Id.Equals(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "exp"), "2", 4))));
            }
            else
            {
                // Here each lookup identity reads NextOrder again, instead of using fixed numbers.
                accountGroup.MemberIds.AddRange(result.ReportElements.Where(element => element.Id.Equals(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "1",this.NextOrder))));
                accountGroup.MemberIds.AddRange(result.ReportElements.Where(element => element.Id.Equals(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "exp"), "2",this.NextOrder))));
            }

            // The group is registered after its member search, so the elements added below are not
            // among the elements searched.
            result.AddReportElementGroup(accountGroup);


            if (this.IsNonUniqueTestConnection)
            {
                // The identities bs/2, in/2 and in/3 repeat earlier ones, and all three share one
                // display name. This gives the non-unique connection repeated ids and names.
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "bs"), "2",this.NextOrder), true) { DisplayName = "This name is duplicated" });
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "2",this.NextOrder), true) { DisplayName = "This name is duplicated" });
                AddElement(result, new MockReportElement(new MockReportElementIdentity(new ReportElementTypeIdentity(ElementUsage.Account, "in"), "3",this.NextOrder), true) { DisplayName = "This name is duplicated" });
            }
        }
    }
}
