/*
 * Supplies a fixed currency tree: one Currency type group holding USD, INR, CAD and EUR as
 * elements with ids 1 to 4 of a shared type.
 */
using System;

using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class CurrencyProvider : ReportElementProvider
	{
		/// <summary>
		/// Static, so every provider instance and every tree it builds share the same type identity
		/// and type.
		/// </summary>
		private static readonly MockReportElementTypeIdentity typeIdentity = new MockReportElementTypeIdentity
			(EntityType.Currency, 7);

		private static readonly MockReportElementType type = new MockReportElementType(typeIdentity, "Currency");
		
		public override int SortOrder { get; }

		public CurrencyProvider(ICredential credential, ConnectionInfo connectionInfo, int sortOrder)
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
			ReportElementNode currencyNode =
				new ReportElementNode(new ReportElementTypeGroup(typeIdentity, "Currency"));
			// AppendChild returns the USD node and each AppendSibling returns the newly added
			// node, so all four currencies land as children of currencyNode in this order.
			currencyNode
				.AppendChild(new Currency(new MockReportElementIdentity(1, type), "USD"))
				.AppendSibling(new Currency(new MockReportElementIdentity(2, type), "INR"))
				.AppendSibling(new Currency(new MockReportElementIdentity(3, type), "CAD"))
				.AppendSibling(new Currency(new MockReportElementIdentity(4, type), "EUR"));
			return currencyNode;
		}
	}
}
