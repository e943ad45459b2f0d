using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	/// <summary>
	/// Opens find (or replace) for the elements selected in the review tree.
	/// </summary>
	public class FindReplaceReportContentCommand : BaseCommand
	{
		private readonly ILocationDefinitionFacade locationDefinitionFacade;
		private readonly bool replace;

		public FindReplaceReportContentCommand(ILocationDefinitionFacade locationDefinitionFacade, bool replace)
		{
			this.locationDefinitionFacade = locationDefinitionFacade ?? throw new ArgumentNullException(nameof(locationDefinitionFacade));
			this.replace = replace;
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			var items = GetItems(parameter);
			return items.Count > 0 && items.All(i => i.CanFind);
		}

		protected override void ExecuteInternal(object parameter)
		{
			var items = GetItems(parameter);
			if (items.Count > 0)
			{
				this.locationDefinitionFacade.Find(items, this.replace);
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
