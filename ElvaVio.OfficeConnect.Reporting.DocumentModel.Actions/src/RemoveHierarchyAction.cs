/*
 * Removes report hierarchies from a sheet as a reversible action. The constructors check and keep
 * the document, sheet and locations. ExecuteInternal calls the static Execute, which finds each
 * location's root report part through the sheet's ReportSheetDefinition and removes the hierarchy
 * under that root. The sheet-changed notification is raised only when Execute returns true.
 * Calling the static Execute directly skips that notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	public class RemoveHierarchyAction : ReversibleAction
	{
		private readonly DocumentManager documentManager;

		private readonly Document document;
		private readonly Sheet sheet;
		private readonly IEnumerable<Location> locations;

		/// <summary>
		/// The location infos are resolved through the location manager. A null manager yields null
		/// locations, which the other constructor's locations check then rejects.
		/// </summary>
		public RemoveHierarchyAction(
		DocumentManager documentManager,
			ILocationManager locationManager,
			Document document,
			Sheet sheet,
			IEnumerable<ILocationInfo> locationsInfo)
			: this(documentManager, document, sheet, locationManager?.GetLocations(locationsInfo))
		{ }

		public RemoveHierarchyAction(
		DocumentManager documentManager,
			Document document,
			Sheet sheet,
			IEnumerable<Location> locations)
		{
			this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));

			this.document = document ?? throw new ArgumentNullException(nameof(document));
			this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
			// Locations for which IsNullOrEmpty is true are refused with an ArgumentException.
			if (locations.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(locations));
			}
			this.locations = locations;
		}

		public static bool Execute(Sheet sheet, IEnumerable<Location> locations)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			if (locations == null)
			{
				throw new ArgumentNullException(nameof(locations));
			}

			var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			if (reportSheetDefinition == null)
			{
				throw new InvalidOperationException("A hierarchy can't be removed from a sheet that doesn't contain a report definition.");
			}
			// Each found root overwrites result, so the value returned is the outcome for the last
			// location that resolved to a root. Locations without a root leave it unchanged, and
			// the result stays false if none resolve.
			bool result = false;
			foreach (Location location in locations)
			{
				var reportPart = reportSheetDefinition.GetRoot(location);
				if (reportPart != null)
				{
					result = reportSheetDefinition.RemoveHierarchy(reportPart.Location);
				}
			}
			return result;
		}

		protected override ActionResult ExecuteInternal()
		{
			if (Execute(sheet, locations))
			{
				// Listeners are notified only after a removal reported success.
				documentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));
				return ActionResult.Success;
			}
			return ActionResult.Failed;
		}
	}
}
