/*
 * Supplies a fixed, hand-built account tree under an Accounts type group, with the shared Account
 * type exposed statically for other code.
 */
using System;

using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class MockAccountsProvider : ReportElementProvider
	{
		public static MockReportElementTypeIdentity AccountTypeIdentity { get; } = new MockReportElementTypeIdentity(EntityType.Account, 1);

		/// <summary>
		/// Static property initializers run in textual order, so AccountTypeIdentity is already set
		/// when AccountType uses it.
		/// </summary>
		public static MockReportElementType AccountType { get; } =
			new MockReportElementType(AccountTypeIdentity, "Account");
		
		public override int SortOrder { get; }

		public MockAccountsProvider(ICredential credential, ConnectionInfo connectionInfo, int sortOrder)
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
			ReportElementNode accountNode = new ReportElementNode(new ReportElementTypeGroup(AccountTypeIdentity, "Accounts"));
			// Each AppendChild and AppendSibling returns the node just added, and Parent climbs
			// back up. Result: GL Accounts > Assets > Current Assets holding Bank Account, CD,
			// Savings Account, Other Account (with child Swiss Bank) and Accts Receivable; three
			// Parent steps then return to GL Accounts, so Custom, Metric, Modeled and Cube become
			// its siblings under the root, and Cube gets the Sales Cube group, which holds Sales
			// Cube Accounts.
			accountNode.AppendChild(new ReportElementGroup(new MockReportElementGroupIdentity("gl_accounts"), "GL Accounts"))
				.AppendChild(new Account(new MockReportElementIdentity(1, AccountType), "Assets"))
				.AppendChild(new Account(new MockReportElementIdentity(2, AccountType), "Current Assets"))
				.AppendChild(new Account(new MockReportElementIdentity(3, AccountType), "Bank Account"))
				.AppendSibling(new Account(new MockReportElementIdentity(4, AccountType), "CD"))
				.AppendSibling(new Account(new MockReportElementIdentity(5, AccountType), "Savings Account"))
				.AppendSibling(new Account(new MockReportElementIdentity(6, AccountType), "Other Account"))
				.AppendChild(new Account(new MockReportElementIdentity(7, AccountType), "Swiss Bank"))
				.Parent
				.AppendSibling(new Account(new MockReportElementIdentity(8, AccountType), "Accts Receivable"))
				.Parent
				.Parent
				.Parent
				.AppendSibling(new Account(new MockReportElementIdentity(9, AccountType), "Custom"))
				.AppendSibling(new Account(new MockReportElementIdentity(10, AccountType), "Metric"))
				.AppendSibling(new Account(new MockReportElementIdentity(11, AccountType), "Modeled"))
				.AppendSibling(new Account(new MockReportElementIdentity(12, AccountType), "Cube"))
				.AppendChild(new ReportElementGroup(new MockReportElementGroupIdentity("Sales_cube"), "Sales Cube"))
				.AppendChild(new ReportElementGroup(new MockReportElementGroupIdentity("sales_cube_accounts"), "Sales Cube Accounts"));
			
			return accountNode;
		}
	}
}
