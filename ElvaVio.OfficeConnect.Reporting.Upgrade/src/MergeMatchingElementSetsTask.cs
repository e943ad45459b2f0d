using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
	/// <summary>
	/// A <see cref="ILegacyDocumentUpgradeTask"/> that merges multiple element sets in report criteria into the first element set.
	/// </summary>
	[Export(typeof(ILegacyDocumentUpgradeTask))]
	internal class MergeMatchingElementSetsTask : ILegacyDocumentUpgradeTask
	{
		/// <summary>
		/// Returns the internal Report Definition version with which this upgrade task was released.
		/// </summary>
		public int AppliesToVersion
		{
			get
			{
				return 12;
			}
		}

		/// <summary>
		/// Returns the internal Report Definition revision with which this upgrade task was last modified.
		/// </summary>
		public int? AppliesToRevision
		{
			get
			{
				return 0;
			}
		}

		private static ConcurrentBag<UpgradeResult> upgradeResults;

		/// <summary>
		/// Upgrades the <see cref="ExcelDocumentData"/> from <see cref="AppliesToVersion"/> to the internal Report Definition version that the <see cref="DataSession"/> is configured
		/// to target.
		/// </summary>
		/// <param name="document">The document to upgrade</param>
		/// <param name="dataSession">A 'discovery' mode data session with server version at least equal to the major/minor components of <see cref="AppliesToVersion"/>.</param>
		/// <returns>A task that returns the results of the upgrade.</returns>
		public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
		{
			ExcelDocumentData data = document as ExcelDocumentData;
			if (data == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			// The bag is reset on each call, and several sheet bodies add to it at the same time,
			// so it has to stay a thread-safe collection.
			upgradeResults = new ConcurrentBag<UpgradeResult>();

			Parallel.ForEach(
				data.DesignSheets,
				new ParallelOptions { MaxDegreeOfParallelism = AppThreading.GeneralMaxThreadCount },
				designSheet =>
				{
					// Sheet-level criteria have no cell, so any result for them is recorded at row
					// 0, column 0.
					UpgradeCriteriaElementSets(designSheet.Criteria, designSheet.SheetKey, 0, 0);
					foreach (NuggetFolioCache nfc in designSheet.GetAllNfcs())
					{
						int row;
						int column;

						// The cell position comes from the location when it is a cell or a cell
						// reference. Otherwise it falls back to the cache's own Row and Column.
						CellLocation cellLoc = nfc.Location as CellLocation;
						CellReferenceLocation cellRefLoc = nfc.Location as CellReferenceLocation;

						if (cellLoc != null)
						{
							row = cellLoc.CellAddress.Row;
							column = cellLoc.CellAddress.Column;
						}
						else if (cellRefLoc != null)
						{
							row = cellRefLoc.CellLocation.CellAddress.Row;
							column = cellRefLoc.CellLocation.CellAddress.Column;
						}
						else
						{
							row = nfc.Row;
							column = nfc.Column;
						}

						// Either link in this chain may be null. A null criteria is skipped by the
						// early return in UpgradeCriteriaElementSets.
						UpgradeCriteriaElementSets(
							nfc.MyCategoryNuggetContainer?.NuggetData?.Criteria,
							designSheet.SheetKey,
							row,
							column);
					}
				});

			// This runs only after every sheet body has finished, because Parallel.ForEach does
			// not return before then.
			UpgradeToCustomCalendarTask customCalendarTask = new UpgradeToCustomCalendarTask();
			customCalendarTask.Update(document, dataSession);

			return upgradeResults;
		}

		/// <summary>
		/// Merges all element sets of the specified <see cref="ReportCriteria"/> into its first element set and removes the others.
		/// </summary>
		/// <param name="criteria">The criteria to upgrade.</param>
		/// <param name="sheetKey">Sheet key.</param>
		/// <param name="row">Row.</param>
		/// <param name="column">Column.</param>
		private static void UpgradeCriteriaElementSets(ReportCriteria criteria, Guid sheetKey, int row, int column)
		{
			if (criteria == null)
			{
				return;
			}

			int totalElementSets = criteria.ElementSets.Count();

			// Only proceed if the report has multiple element sets.
			if (totalElementSets <= 1)
			{
				return;
			}

			ReportElementSet constantSet = null;
			// The array has one slot for each set after the first, and the loop fills exactly that
			// many slots.
			ReportElementSet[] elementSetsToCombine = new ReportElementSet[totalElementSets - 1];
			int totalSets = 0;
			bool shouldShowUpgradedMessage = false;

			foreach (ReportElementSet elements in criteria.ElementSets)
			{
				if (constantSet == null)
				{
					constantSet = elements;
				}
				else
				{
					// Identities from every later set are folded into the first set. The message
					// is raised only if at least one new identity was actually added.
					shouldShowUpgradedMessage |= CopyElement(constantSet, elements);

					elementSetsToCombine[totalSets++] = elements;
				}
			}

			// Sets are removed only after the loop above finishes, so criteria.ElementSets is not
			// changed while it is being enumerated.
			foreach (ReportElementSet set in elementSetsToCombine)
			{
				criteria.RemoveElementSet(set);
			}

			// When the extra sets added nothing new, they are still removed, but no message is
			// reported.
			if (shouldShowUpgradedMessage)
			{
				UpgradeResult result = new UpgradeResult(sheetKey, row, column);
				result.Add(Strings.MergedElementSets, ElvaVio.Common.ResultMessageType.Info);

				upgradeResults.Add(result);
			}
		}

		/// <summary>
		/// Copies the elements of one <see cref="ReportElementSet"/> that the other doesn't have into the other.
		/// </summary>
		/// <param name="destinationSet">The constant element set.</param>
		/// <param name="sourceSet">The element set containing elements of interest that may or may not be in the destinationSet.</param>
		/// <returns>True when the parameter destination was changed as a result of the operation; otherwise, false.</returns>
		private static bool CopyElement(ReportElementSet destinationSet, ReportElementSet sourceSet)
		{
			// Identities flow from sourceSet into destinationSet. For example, with a first set
			// {A,B} and a later set {B,C}, only C is added and the method returns true.
			bool succeeded = false;

			foreach (ElvaVio.Reporting.DataAdapter.ReportElementIdentity elementSource in sourceSet.ElementIdentities())
			{
				if (!destinationSet.Contains(elementSource))
				{
					destinationSet.AddElementIdentity(elementSource);

					succeeded = true;
				}
			}

			return succeeded;
		}
	}
}
