using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	/// <summary>
	/// Removes the report content selected in the review tree from the selected cells.
	/// </summary>
	public class DeleteReportContentCommand : BaseCommand
	{
		private readonly ILocationDefinitionFacade locationDefinitionFacade;

		public DeleteReportContentCommand(ILocationDefinitionFacade locationDefinitionFacade)
		{
			this.locationDefinitionFacade = locationDefinitionFacade ?? throw new ArgumentNullException(nameof(locationDefinitionFacade));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			var items = GetItems(parameter);
			return items.Count > 0 && items.All(i => i.CanDelete);
		}

		protected override void ExecuteInternal(object parameter)
		{
			var items = GetItems(parameter);
			if (items.Count > 0 && items.All(i => i.CanDelete))
			{
				this.locationDefinitionFacade.Delete(items);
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
