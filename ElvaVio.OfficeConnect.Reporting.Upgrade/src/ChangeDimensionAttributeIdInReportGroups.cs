using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Reporting.DataAdapter.AP;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
	/// <summary>
	/// A <see cref="IDocumentUpgradeTask"/> that replaces report group entities identified by planning element type identities with
	/// group entities identified by the matching element type node of the report elements.
	/// </summary>
	[Export(typeof(IDocumentUpgradeTask))]
	internal class ChangeDimensionAttributeIdInReportGroups : IDocumentUpgradeTask
	{
		/// <summary>
		/// Returns the internal Report Definition version with which this upgrade task was released.
		/// </summary>
		public int AppliesToVersion
		{
			get { return 22; }
		}

		/// <summary>
		/// Returns the internal Report Definition revision with which this upgrade task was last modified.
		/// </summary>
		public int? AppliesToRevision
		{
			get { return 0; }
		}

		/// <summary>
		/// Upgrades the <see cref="IUpgradeDocument"/> from <see cref="AppliesToVersion"/> to the internal Report Definition version that the <see cref="DataSession"/> is configured
		/// to target.
		/// </summary>
		/// <param name="upgradeDocument">The document to upgrade.</param>
		/// <param name="dataSession">A 'discovery' mode data session with server version at least equal to the major/minor components of <see cref="AppliesToVersion"/>.</param>
		/// <returns>A task that returns the results of the upgrade.</returns>
		public IEnumerable<UpgradeResult> Update(IUpgradeDocument upgradeDocument, DataSession dataSession)
		{
			if (upgradeDocument == null)
			{
				throw new ArgumentNullException(nameof(upgradeDocument));
			}

			if (dataSession == null)
			{
				throw new ArgumentNullException(nameof(dataSession));
			}

			// Without an element result nothing can be mapped, and the document is left unchanged.
			ReportElementResult reportElementResult = dataSession.GetElements();
			if (reportElementResult == null)
			{
				return Enumerable.Empty<UpgradeResult>();
			}

			// Replacements are collected first and applied in one batch, so GroupEntities is not
			// modified while the query is still iterating it.
			List<(GroupEntity oldEntity, GroupEntity newEntity)> replacements = new List<(GroupEntity oldEntity, GroupEntity newEntity)>();
			ReportDocumentDefinition reportDocumentDefinition = upgradeDocument.Document.GetDefinition<ReportDocumentDefinition>();

			// The only candidates are groups whose identity is a planning element type identity of
			// the dimension, attribute, level attribute or dimension attribute kind.
			foreach (GroupEntity planningElementGroup in reportDocumentDefinition.GroupEntities.Where(
				g => ((g.Identity as PlanningElementTypeIdentity) != null
					&& (g.Identity as PlanningElementTypeIdentity) != null
					&& (((PlanningElementTypeIdentity)g.Identity).EntityType == EntityType.Dimension
						|| ((PlanningElementTypeIdentity)g.Identity).EntityType == EntityType.LevelAttribute
						|| ((PlanningElementTypeIdentity)g.Identity).EntityType == EntityType.DimensionAttribute))
			))
			{
				var node = reportElementResult.GetElementTypeNode(planningElementGroup.Identity);
				// A group whose type has no node in the result is kept as it is. Otherwise the new
				// entity keeps the adapter id and the instance identity, and takes the node's Id
				// as its identity.
				if (node != null)
				{
					replacements.Add((planningElementGroup, new GroupEntity(planningElementGroup.AdapterId, planningElementGroup.InstanceIdentity, node.Value.Id)));
				}
			}

			if (replacements.Count > 0)
			{
				ReportGroupExtensions.UpdateGroupEntities(upgradeDocument.Document, replacements);
			}

			// No messages are returned, even when groups were replaced.
			return Enumerable.Empty<UpgradeResult>();
		}
	}
}
