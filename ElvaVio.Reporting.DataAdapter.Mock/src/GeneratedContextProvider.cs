/*
 * Supplies the context group for the generated adapter: a Contexts type group with QTD and YTD
 * elements, ids 1 and 2.
 */
using System;

using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class GeneratedContextProvider : ReportElementProvider
	{
		/// <summary>
		/// Shared static type with type id 1002; ContextGroupIdentity exposes its Id so other code
		/// can refer to this group.
		/// </summary>
		private static readonly GeneratedMockReportElementType contextElementType =
			new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Context, 1002), "Context");
		
		public override int SortOrder
		{
			get
			{
				// Fixed sort order of 4; unlike the mock providers it is not passed in.
				return 4;
			}
		}

		public static EntityIdentity ContextGroupIdentity
		{
			get
			{
				return contextElementType.Id;
			}
		}

		/// <summary>
		/// Only non-null checks are needed here, since the tree never varies and takes nothing from
		/// settings.
		/// </summary>
		public GeneratedContextProvider(ICredential credential, ConnectionInfo connectionInfo)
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
		}

		public override ReportElementNode GetElementTree(DataInstance dataInstance)
		{
			var contextNode = new ReportElementNode(new ReportElementTypeGroup(contextElementType.Id, "Contexts"));

			contextNode.AppendChild(new Context(new MockReportElementIdentity(1, contextElementType), "QTD"));

			contextNode.AppendChild(new Context(new MockReportElementIdentity(2, contextElementType), "YTD"));

			return contextNode;
		}
	}
}
