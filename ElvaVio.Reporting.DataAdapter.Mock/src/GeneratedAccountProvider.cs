using System;

using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	/// <summary>
	/// Builds a random account forest that is repeatable, because the generator comes from settings
	/// with a fixed seed.
	/// </summary>
	public class GeneratedAccountProvider : ReportElementProvider
	{
		private readonly GeneratedDataAdapterSettings settings;

		private static readonly GeneratedMockReportElementType accountType = new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Account, 1), "Account");
		
		public override int SortOrder
		{
			get
			{
				return 1;
			}
		}

		public static EntityIdentity AccountGroupIdentity
		{
			get
			{
				return accountType.Id;
			}
		}

		public static ReportElementType AccountElementType
		{
			get
			{
				return accountType;
			}
		}

		public GeneratedAccountProvider(ICredential credential, ConnectionInfo connectionInfo, GeneratedDataAdapterSettings settings)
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

			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			this.settings = settings;
		}

		public override ReportElementNode GetElementTree(DataInstance dataInstance)
		{
			ReportElementNode accountNode = new ReportElementNode(new ReportElementTypeGroup(accountType.Id, "Accounts"));
			var dataGenerator = this.settings.DataGenerator;
			// Ids are shared across all roots via ref, so they stay unique for the whole tree.
			int elementIdCounter = 0;

			// Both the names and the child counts are drawn from the same generator, so changing
			// the number or order of draws changes every account that follows.
			for (int rootAccountCounter = 0; rootAccountCounter < settings.AccountRootLevelCount; rootAccountCounter++)
			{
				// Generate a name for an Account
				var id = new MockReportElementIdentity(elementIdCounter++, accountType);
				var name = dataGenerator.NextString(settings.AccountLength);

				// Create and add a child account to its parent account node 
				var element = new Account(id, name);
				var currentNode = accountNode.AppendChild(element);

				// Add descendant nodes
				GeneratedAccountProvider.AddChildren(currentNode, this.settings, 0, ref elementIdCounter);
			}

			return accountNode;
		}

		private static void AddChildren(ReportElementNode node, GeneratedDataAdapterSettings settings, int depth, ref int id)
		{
			// Children of root accounts are at depth 1; a node adds no more children once the
			// depth exceeds MaxChildLevels. With the default of 2, there are up to two levels
			// below each root.
			depth++;

			// Check if the node reached its maximum depth
			if (depth > settings.MaxChildLevels)
			{
				return;
			}

			int lastId = id;

			// Add child nodes to the current node
			int childCount = settings.DataGenerator.Next(0, settings.MaxChildren + 1);

			for (int counter = 0; counter < childCount; counter++)
			{
				// Generate element code
				MockReportElementIdentity elementId = new MockReportElementIdentity(lastId++, accountType);
				string name = settings.DataGenerator.NextString(settings.AccountLength);

				// Create and add a child account to its parent account node
				var element = new Account(elementId, name);
				var currentNode = node.AppendChild(element);

				// Add nodes to the descendant account node
				AddChildren(currentNode, settings, depth, ref lastId);
			}

			// The ids consumed by this whole subtree are written back, so the caller's next
			// sibling continues from there.
			id = lastId;
		}
	}
}
