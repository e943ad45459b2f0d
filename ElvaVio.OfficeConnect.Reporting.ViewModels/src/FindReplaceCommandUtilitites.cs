/*
 * Shared helpers for the find and replace commands. They unpack the object array a command
 * receives into its flags and tree items, and check that every item carries a report element
 * identity. They also map the items and the workbook flag to what the find and replace service
 * takes. GetElementIdentities assumes DoAllHaveElementIdentity has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	internal static class FindReplaceCommandUtilitites
	{
		public static bool DoAllHaveElementIdentity(IEnumerable<ITreeItem> items)
		{
			// Emptiness is checked first because All returns true for an empty sequence, which
			// would enable a search with nothing to find.
			if (items.IsNullOrEmpty())
			{
				return false;
			}

			return items.All(i => (i is EntityIdentityTreeItem entityIdTreeItem) && entityIdTreeItem.Value is ElvaVio.Reporting.DataAdapter.ReportElementIdentity);
		}

		public static FindReplaceScope GetFindReplaceScope(bool FindInBook)
		{
			return FindInBook ? FindReplaceScope.Book : FindReplaceScope.SelectedSheets;
		}

		public static IEnumerable<ElvaVio.Reporting.DataAdapter.ReportElementIdentity> GetElementIdentities(IEnumerable<ITreeItem> items)
		{
			// The result is lazy, so the casts run only when the service enumerates it. An item
			// that is not an EntityIdentityTreeItem throws at that point, and a value that is not
			// a ReportElementIdentity becomes null.
			return items
				.Cast<EntityIdentityTreeItem>()
				.Select(i => i.Value as ElvaVio.Reporting.DataAdapter.ReportElementIdentity);
		}

		public static (bool findInWorkbook, IEnumerable<ITreeItem> items) CastFindParameter(object parameter)
		{
			// A non-array parameter throws InvalidCastException here. A null one passes through
			// and then fails the length check with ArgumentException.
			var paramArray = (object[])parameter;
			if (paramArray?.Length != 2)
			{
				throw new ArgumentException("Two parameters are needed to execute this command.");
			}

			var scope = paramArray[0] switch
			{
				bool findInWorkbook => findInWorkbook,
				_ => throw new ArgumentException("The first parameter should be a boolean.")
			};

			return (scope, CastTreeItemsParameter(paramArray[1]));
		}

		public static (bool searchAll, IEnumerable<ITreeItem> existingElements, IEnumerable<ITreeItem> newElements, bool isRemove) CastReplaceParameter(object parameter)
		{
			var paramArray = (object[])parameter;
			// Expects [find-in-workbook flag, find items, replace items, remove flag].
			if (paramArray?.Length != 4)
			{
				throw new ArgumentException("Four parameters are needed to execute this command.");
			}

			var findScope = paramArray[0] switch
			{
				bool findInWorkbook => findInWorkbook,
				_ => throw new ArgumentException("The first parameter should be a boolean.")
			};

			var replaceScope = paramArray[3] switch
			{
				bool findInAllCells => findInAllCells,
				_ => throw new ArgumentException("The fourth parameter should be a boolean.")
			};

			return (findScope, CastTreeItemsParameter(paramArray[1]), CastTreeItemsParameter(paramArray[2]), replaceScope);
		}

		public static IEnumerable<ITreeItem> CastTreeItemsParameter(object treeItems)
		{
			// A parameter that is not an IEnumerable of TreeItem yields null rather than an
			// exception.
			var items = treeItems as IEnumerable<TreeItem>;
			if (items == null)
			{
				return null;
			}

			// The underlying items are non-generic so copy it to a new IEnumerable to ensure compilation of subsequent code.
			return items.Select(i => i.Value).Cast<ITreeItem>();
		}
	}
}
