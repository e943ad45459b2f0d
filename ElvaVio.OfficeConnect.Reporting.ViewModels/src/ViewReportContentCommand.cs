using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	/// <summary>
	/// Opens the view of a single label, label suppression or suppression item of the review tree.
	/// </summary>
	public class ViewReportContentCommand : BaseCommand
	{
		private readonly ILocationDefinitionFacade locationDefinitionFacade;

		public ViewReportContentCommand(ILocationDefinitionFacade locationDefinitionFacade)
		{
			this.locationDefinitionFacade = locationDefinitionFacade ?? throw new ArgumentNullException(nameof(locationDefinitionFacade));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			var items = GetItems(parameter);
			return items.Count == 1 && items[0].CanView;
		}

		protected override void ExecuteInternal(object parameter)
		{
			var items = GetItems(parameter);
			if (items.Count == 1 && items[0].CanView)
			{
				this.locationDefinitionFacade.View(items[0]);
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
