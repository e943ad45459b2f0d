/*
 * Holds the immutable input for applying a report group. The apply type must be a declared
 * ReportGroupApplyType member, and the selected locations and elements must not be null.
 * DisplayName is stored as given, even if it is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	public sealed class ReportGroupApplyInput
	{
		public ReportGroupApplyType GroupApplyType { get; }

		public string DisplayName { get; }

		public IEnumerable<ILocationInfo> SelectedLocations { get; }
		public IEnumerable<EntityIdentity> SelectedElements { get; }

		public ReportGroupApplyInput(
			ReportGroupApplyType groupApplyType,
			string displayName,
			IEnumerable<ILocationInfo> selectedLocations,
			IEnumerable<EntityIdentity> selectedElements)
		{
			// Enum.IsDefined rejects integers cast to the enum that match no declared member, such
			// as (ReportGroupApplyType)99.
			if (!Enum.IsDefined(typeof(ReportGroupApplyType), groupApplyType))
			{
				throw new InvalidEnumArgumentException(nameof(groupApplyType), (int)groupApplyType, typeof(ReportGroupApplyType));
			}

			SelectedLocations = selectedLocations ?? throw new ArgumentNullException(nameof(selectedLocations));
			SelectedElements = selectedElements ?? throw new ArgumentNullException(nameof(selectedElements));
			GroupApplyType = groupApplyType;
			DisplayName = displayName;
		}
	}
}
