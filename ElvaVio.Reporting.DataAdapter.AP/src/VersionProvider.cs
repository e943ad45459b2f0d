/*
 * Builds the report element tree of planning versions from one version request: a root type-group
 * node, with group entries becoming named group nodes and other entries becoming VersionElement
 * nodes, recursing through each entry's nested versions. During the walk it records whether any
 * version is flagged default and remembers the first operative-plan version. If none is flagged
 * default, that first operative plan is marked default. Both fields are instance state that is
 * reset at the start of each GetElementTree call.
 */
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using APVersion = ElvaVio.Planning.Client.Version;
using ElvaVio.Planning.DataAccess;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Reporting.DataAdapter.AP
{
	public class VersionProvider : PlanningElementProvider
	{
		private VersionElement firstPlanningVersion;
		private bool foundDefault;

		public VersionProvider(PlanningDataProvider provider, int sortOrder)
			: base(provider, sortOrder)
		{
		}

		public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
		{
			var response = await this.PlanningDataProvider.SubmitAsync(new VersionRequest(), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			// A null response or an empty version list yields null rather than an empty root node.
			if ((response == null) || response.Output.Versions.IsNullOrEmpty()) { return null; }

			var parentGroup = new ReportElementTypeGroup(new PlanningElementTypeIdentity(EntityType.Version), Strings.VersionsGroupName);

			var parent = new ReportElementNode(parentGroup);
			// Reset here so a previous tree's findings don't decide this tree's default.
			this.foundDefault = false;
			this.firstPlanningVersion = null;
			foreach (APVersion version in response.Output.Versions)
			{
				this.AddChildVersions(parent, version);
			}
			// Example: with one group holding two operative plans, none flagged default, the first
			// plan reached depth-first becomes default.
			if (!this.foundDefault && this.firstPlanningVersion != null)
			{
				this.firstPlanningVersion.IsDefault = true;
			}
			return parent;
		}

		private void AddChildVersions(ReportElementNode parentNode, APVersion apiVersion)
		{
			ReportElementNode node;
			if (apiVersion.VersionType == VersionType.Group)
			{
				string name = apiVersion.Name;

				// The name may not be unique, so we add an "Id" prefix to reduce the chance of collisions
				ReportElementGroup group = new ReportElementGroup(new StringEntityIdentity("Versions.GroupId" + name), name);

				node = this.AppendChild(parentNode, group);
			}
			else
			{
				VersionElement versionElement = new VersionElement(apiVersion);

				if (versionElement.IsDefault)
				{
					this.foundDefault = true;
				}

				// Only the first operative plan in depth-first order is kept; later plans and
				// other version types don't replace it.
				if (this.firstPlanningVersion == null && apiVersion.VersionType == VersionType.OperativePlan)
				{
					this.firstPlanningVersion = versionElement;
				}

				node = this.AppendChild(parentNode, versionElement);
			}

			// Children attach under the node just created, so the nesting mirrors the response.
			foreach (APVersion child in apiVersion.Versions)
			{
				this.AddChildVersions(node, child);
			}
		}
	}
}
