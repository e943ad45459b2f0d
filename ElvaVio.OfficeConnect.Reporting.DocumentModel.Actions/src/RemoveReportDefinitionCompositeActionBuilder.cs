/*
 * Collects reversible removal actions in call order and wraps them in a single CompositeAction.
 * Each Add method checks its arguments, appends at most one action to the shared list and returns
 * the builder, so calls can be chained before Build. Build passes the accumulated list to the
 * CompositeAction constructor. RemovedContentLocations reads back the locations reported by the
 * list's RemoveReportDefinitionAction instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	public class RemoveReportDefinitionCompositeActionBuilder
	{
		/// <summary>
		/// The order of this list is the order in which actions are handed to the CompositeAction.
		/// </summary>
		private readonly List<ReversibleAction> removeReportDefinitionActions = new List<ReversibleAction>();

		/// <summary>
		/// A new list is built on every read. Its entries follow the order of the actions and then
		/// each action's own order.
		/// </summary>
		public IEnumerable<Location> RemovedContentLocations
		{
			get
			{
				var locations = new List<Location>();
				// OfType skips actions that are not RemoveReportDefinitionAction.
				// RemoveHierarchyAction derives directly from ReversibleAction, so it never adds
				// locations here.
				foreach (var action in removeReportDefinitionActions.OfType<RemoveReportDefinitionAction>())
				{
					locations.AddRange(action.RemovedContentLocations);
				}
				return locations;
			}
		}

		public RemoveReportDefinitionCompositeActionBuilder AddRemoveReportDefinitionActions(
			DocumentManager documentManager,
			Document document,
			IWorkbookClient documentContainerClient,
			DataSession dataSession,
			IEnumerable<Location> locations,
			ContentType contentType,
			IEnumerable<ReportElementIdentity> reportElementIdentities)
		{
			if (documentContainerClient == null)
			{
				throw new ArgumentNullException(nameof(documentContainerClient));
			}
			if (dataSession == null)
			{
				throw new ArgumentNullException(nameof(dataSession));
			}
			if (reportElementIdentities == null)
			{
				throw new ArgumentNullException(nameof(reportElementIdentities));
			}

			// A contentType without a case below adds no action and still returns the builder, so
			// the gap goes unnoticed until the composite runs with fewer actions.
			switch (contentType)
			{
				// Element removal is the only branch that needs the data instance, the element
				// identities and the workbook client itself. The other branches use only the
				// client's LocationManager.
				case ContentType.Element:
					removeReportDefinitionActions.Add(
						new RemoveReportElementAction(
							documentManager,
							document,
							documentContainerClient.LocationManager,
							locations,
							dataSession.DataInstance,
							reportElementIdentities,
							documentContainerClient));
					break;
				case ContentType.Label:
					removeReportDefinitionActions.Add(
						new RemoveReportLabelAction(
							documentManager,
							document,
							documentContainerClient.LocationManager,
							locations));
					break;
				// All four suppression kinds share one action type, and contentType is passed on
				// to tell them apart.
				case ContentType.LabelSuppression:
				case ContentType.ZeroSuppression:
				case ContentType.NullSuppression:
				case ContentType.RoundingSuppression:
					removeReportDefinitionActions.Add(
						new RemoveSuppressionPropertiesAction(
							documentManager,
							document,
							documentContainerClient.LocationManager,
							locations,
							contentType));
					break;
			}
			return this;
		}

		public RemoveReportDefinitionCompositeActionBuilder AddRemoveReportGroupsAction(
			DocumentManager documentManager,
			Document document,
			IEnumerable<ReportGroupInfo> reportGroupInfos)
		{
			if (documentManager == null)
			{
				throw new ArgumentNullException(nameof(documentManager));
			}
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}
			if (reportGroupInfos == null)
			{
				throw new ArgumentNullException(nameof(reportGroupInfos));
			}
			removeReportDefinitionActions.Add(
				new RemoveReportGroupsAction(
					documentManager,
					document,
					reportGroupInfos));
			return this;
		}

		/// <summary>
		/// Unlike AddRemoveReportDefinitionActions, this method checks every argument for null
		/// before adding its action.
		/// </summary>
		public RemoveReportDefinitionCompositeActionBuilder AddRemoveHierarchyAction(
			DocumentManager documentManager,
			ILocationManager locationManager,
			Document document,
			Sheet sheet,
			IEnumerable<Location> locations)
		{
			if (documentManager == null)
			{
				throw new ArgumentNullException(nameof(documentManager));
			}
			if (locationManager == null)
			{
				throw new ArgumentNullException(nameof(locationManager));
			}
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			if (locations == null)
			{
				throw new ArgumentNullException(nameof(locations));
			}
			// The hierarchy action takes Location objects directly, so it uses the constructor
			// that skips location-manager resolution.
			removeReportDefinitionActions.Add(
				new RemoveHierarchyAction(
					documentManager,
					document,
					sheet,
					locations));
			return this;
		}

		public CompositeAction Build()
		{
			return new CompositeAction(removeReportDefinitionActions);
		}
	}
}
