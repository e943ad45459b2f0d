using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	/// <summary>
	/// Switches the selected time elements of the review tree between absolute and relative dates.
	/// </summary>
	public class SwitchCalendarCommand : BaseCommand
	{
		private readonly ILocationDefinitionFacade locationDefinitionFacade;
		private readonly bool toRelative;

		public SwitchCalendarCommand(ILocationDefinitionFacade locationDefinitionFacade, bool toRelative)
		{
			this.locationDefinitionFacade = locationDefinitionFacade ?? throw new ArgumentNullException(nameof(locationDefinitionFacade));
			this.toRelative = toRelative;
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			var items = GetItems(parameter);
			// Only absolute dates switch to relative ones, and only relative ones to absolute.
			return items.Count > 0 && items.All(i => this.toRelative ? i.IsAbsoluteTime : i.IsRelativeTime);
		}

		protected override void ExecuteInternal(object parameter)
		{
			var items = GetItems(parameter);
			if (items.Count > 0)
			{
				this.locationDefinitionFacade.SwitchCalendar(items, this.toRelative);
			}
		}

		/// <summary>
		/// The review tree passes its selected tree items; only report content items count.
		/// </summary>
		private static List<ReportContentTreeItem> GetItems(object parameter)
		{
			return (parameter as IEnumerable<object>)?.OfType<ReportContentTreeItem>().ToList() ?? new List<ReportContentTreeItem>();
		}
	}
}
