/*
 * Drives the link manager panel. TryAddLink asks the provider for a workbook's linkable ranges,
 * records them and builds a tree that PanelView displays. ApplyRangeName later writes link syntax
 * for a chosen range into the current selection. Each tree has one Root per workbook and one
 * Parent per worksheet that has ranges; under each sheet are two Parent groups, table links and
 * single links, which hold the Range leaves. PanelView is dereferenced without a null check, so it
 * must be set before TryAddLink can succeed.
 */
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
	public class LinkCreatorPresenter : ILinkCreatorPresenter
	{
		private readonly LinkManagementProvider provider;

		public IUCCrossfireLinksView PanelView { get; set; }

		/// <summary>
		/// Holds at most one entry per workbook as matched by SpecialEquals, because TryAddLink
		/// replaces any earlier match.
		/// </summary>
		private readonly List<CrossfireLinkSourceInfo> sourceInfos =
			new List<CrossfireLinkSourceInfo>();

		public LinkCreatorPresenter(LinkManagementProvider provider)
		{
			this.provider = provider;
		}

		// Add workbook root node to control and load link objects of the root file
		public bool TryAddLink(LibraryObjectHeader header, out string errorMessage)
		{
			// Update remote locations to be displayed correctly in the view
			if(header.MyObjectType == ObjectType.Remote) { header.ObjectRelativeLocation = ShareCollection.PathToUnc(header.ObjectRelativeLocation); }
		
			// On failure the provider's message is passed back through errorMessage, and nothing
			// is recorded or shown.
			if (!provider.TryGetLinkableRangeNamesBySheet(header, out var rangesBySheets, out var worksheets, out var workbookPassword, out errorMessage))
			{
				return false;
			}

			CrossfireLinkSourceInfo info = new CrossfireLinkSourceInfo
			{
				MyHeader = header,
				MyRangeInfos = rangesBySheets,
				MyWorkSheets = worksheets,
				MyPassword = workbookPassword,
			};

			// Remove an existing workbook node that is identical to a newly selected workbook
			CrossfireLinkSourceInfo existingItem = sourceInfos.FirstOrDefault(a => { return (a.MyHeader.SpecialEquals(header)); });
			// Re-adding the same workbook replaces its earlier entry instead of duplicating it.
			if (existingItem != null)
			{
				sourceInfos.Remove(existingItem);
			}

			sourceInfos.Add(info);
			// Build Link Tree Data for the Entire Workbook
			CrossfireLinkTreeItem link = BuildCrossfireLinkTree(info);

			// Called only after sourceInfos is updated, so the displayed tree and the stored info
			// come from the same provider result.
			PanelView.AddToTree(link);
			return true;
		}

        // Create the crossfire link tree data structure object to fill in the Crossfire Link Manager view tree
        private CrossfireLinkTreeItem BuildCrossfireLinkTree(CrossfireLinkSourceInfo info)
        {
            return BuildCrossfireLinkTree(info.MyHeader, info.MyWorkSheets, info.MyRangeInfos, info.MyPassword);
        }

        /// <summary>
        /// Only the root gets the header and password; sheet and group nodes get neither, and each
        /// Range leaf gets the header but no password. Sheets keep the order of workSheets, and a
        /// sheet absent from rangeInfos gets no node. For example, sheets ["Summary","Data"] with
        /// ranges only under "Data" give a root with the single child "Data".
        /// </summary>
        private CrossfireLinkTreeItem BuildCrossfireLinkTree(LibraryObjectHeader header, List<String> workSheets, Dictionary<string, List<LinkManagementProvider.ExcelRangeInfo>> rangeInfos, string password)
        {
            CrossfireLinkTreeItem item = new CrossfireLinkTreeItem();
            item.DisplayName = header.ObjectName;
            item.MyHeader = header;
            item.MyType = CrossfireLinkTreeItem.NodeType.Root;
            item.MyPassword = password;
            // get named ranges for each sheet
            foreach (string sheetName in workSheets)
            {
                List<LinkManagementProvider.ExcelRangeInfo> sheetRangeInfos;
                if (rangeInfos.TryGetValue(sheetName, out sheetRangeInfos))
                {
                    CrossfireLinkTreeItem parent = new CrossfireLinkTreeItem();
                    parent.DisplayName = sheetName;
                    parent.MyType = CrossfireLinkTreeItem.NodeType.Parent;
                    item.MyChildren.Add(parent);

                    // Both group nodes are added even when a sheet has no ranges of that kind, so
                    // they may be empty.
                    CrossfireLinkTreeItem tableNames = new CrossfireLinkTreeItem();
                    tableNames.DisplayName = "Table Links";
                    tableNames.MyType = CrossfireLinkTreeItem.NodeType.Parent;
                    parent.MyChildren.Add(tableNames);

                    CrossfireLinkTreeItem cellNames = new CrossfireLinkTreeItem();
                    cellNames.DisplayName = "Single Links";
                    cellNames.MyType = CrossfireLinkTreeItem.NodeType.Parent;
                    parent.MyChildren.Add(cellNames);

                    // Sorts in place using ExcelRangeInfo's own ordering. The list is the one
                    // stored in the source info's dictionary, so the stored ranges are reordered
                    // too.
                    sheetRangeInfos.Sort();

                    foreach (LinkManagementProvider.ExcelRangeInfo rangeInfo in sheetRangeInfos)
                    {
                        //cell level named range
                        if (rangeInfo.IsCellLevel)
                        {
                            CrossfireLinkTreeItem cellLevelItem = new CrossfireLinkTreeItem();
                            if (!string.IsNullOrEmpty(rangeInfo.CellValueText))
                            {
                                // For example, range "Revenue" with cell text "1,200" displays as
                                // "Revenue [ 1,200 ]".
                                cellLevelItem.DisplayName = String.Format("{0} [ {1} ]", rangeInfo.RangeName, rangeInfo.CellValueText);
                            }
                            else
                            {
                                cellLevelItem.DisplayName = rangeInfo.RangeName;
                            }
                            cellLevelItem.MyType = CrossfireLinkTreeItem.NodeType.Range;
                            cellLevelItem.MyRangeInfo = rangeInfo;
                            cellLevelItem.MyHeader = header;
                            cellNames.MyChildren.Add(cellLevelItem);
                        }
                        else // table linkable range
                        {
                            CrossfireLinkTreeItem tableRangeItem = new CrossfireLinkTreeItem();
                            tableRangeItem.DisplayName = rangeInfo.RangeName;
                            tableRangeItem.MyType = CrossfireLinkTreeItem.NodeType.Range;
                            tableRangeItem.MyRangeInfo = rangeInfo;
                            tableRangeItem.MyHeader = header;
                            tableNames.MyChildren.Add(tableRangeItem);
                        }
                    }
                }
            }

            return item;
        }

        //Apply Crossfire link syntax to open linked table/form with section/table of the linked Excel Range 
        public bool ApplyRangeName(LibraryObjectHeader header, LinkManagementProvider.ExcelRangeInfo rangeInfo, bool dragDrop, CrossfireLinkingDragDropPath path, string password, bool isFromTaggingParagraph)
        {
            // The selection checks run for non-drag applies and for drags that start in the tree.
            // Drags from any other path skip them.
            if ((!dragDrop) || path == CrossfireLinkingDragDropPath.FromTree) // Applying Link from Tree dropdown Selection or context menu Apply Button
            {
                // From Crossfire Link Manager, check if selection is not link enabled
                if (!CanApplyToCurrentSelection(rangeInfo))
                {
                    return false;
                }
            }
            // These defaults are what finally restores if a Set call throws before it reports the
            // prior state.
            bool beginIgnoreEvents = true;
            bool oldScreenUpdating = false;
            bool oldDisplayAlerts = false;
            try
            {
                // Screen updating and alerts are turned off and events are ignored while the link
                // is written. The previous values are captured for restoring in finally.
                DocumentData.MyDesignTemplate.SetScreenUpdating(false, out oldScreenUpdating);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out oldDisplayAlerts);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out beginIgnoreEvents);

                //Apply Crossfire link syntax to selected Excel Cell or Range
                string errorMessage = null;
                // On failure the provider's message is shown and false is returned; finally still
                // restores the saved states.
                if (!provider.TryCreateLink(header, rangeInfo.RangeName, isFromTaggingParagraph, out errorMessage))
                {
                    ElvaVio.OfficeConnect.Windows.ApplicationMessageBox.Show(errorMessage);
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and shown to the user instead of propagating, and
                // execution continues to the final return.
                ElvaVio.Common.Logger.LogException(e, e.Message);
                ElvaVio.OfficeConnect.Windows.ApplicationMessageBox.Show(e.Message);
            }
            finally
            {
                // Runs on every exit path, including both early returns, so the template's display
                // and event state is always restored.
                DocumentData.MyDesignTemplate.SetScreenUpdating(oldScreenUpdating, out _);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(oldDisplayAlerts, out _);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(beginIgnoreEvents, out _);
            }
            return true;
        }

        /// <summary>
        /// Runs four checks in order, and the first that fails shows a message and returns false. A
        /// selected block that already has a link, a table selection that conflicts with the range
        /// kind, an empty cell outside a table, and markup in or across the selection each block
        /// the link.
        /// </summary>
        private bool CanApplyToCurrentSelection(LinkManagementProvider.ExcelRangeInfo rangeInfo)
        {
            DetailBlock detailBlock = WordControlsInteractionManager.GetCurrentlySelectedDetailBlock(provider.CurrentNoteBlock);
            // A selected detail block whose cache already has an ExcelLinkId cannot take another
            // link.
            if (detailBlock != null && detailBlock.MyNuggetFolioCache != null && !string.IsNullOrEmpty(detailBlock.MyNuggetFolioCache.ExcelLinkId))
            {
                ElvaVio.OfficeConnect.Windows.ApplicationMessageBox.Show(Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Crossfire.Linking.PublishRestrictionError"));
                return false;
            }
            DetailTable selectedTable = DocumentData.MyDesignTemplate.GetDetailTableFromSelection();
            // Inside a detail table, table-level ranges are always refused. Cell-level ranges are
            // refused only when the table already carries an ExcelLinkId.
            if ((selectedTable != null && !rangeInfo.IsCellLevel) || 
                (selectedTable != null && rangeInfo.IsCellLevel && !string.IsNullOrEmpty(selectedTable.MyNuggetFolioCache.ExcelLinkId)))
            {
                ElvaVio.OfficeConnect.Windows.ApplicationMessageBox.Show(Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Crossfire.Linking.PublishRestrictionError"));
                return false;
            }
            // Outside a table, a cell-level range whose source cell is empty is refused with its
            // own message.
            if (!DocumentData.MyDesignTemplate.CurrentSelectionInsideTable() && rangeInfo.IsCellLevel && rangeInfo.IsEmptyCellValue)
            {
                ElvaVio.OfficeConnect.Windows.ApplicationMessageBox.Show(Strings.EmptyCellLinkError);
                return false;
            }

            // Both markup checks are evaluated first, and either one being true refuses the link.
            var containsMarkup = DocumentData.MyDesignTemplate.DoesSelectionContainMarkup();
            var spansMarkup = DocumentData.MyDesignTemplate.DoesSelectionSpanMarkup();
            
            if (containsMarkup || spansMarkup)
            {
                ElvaVio.OfficeConnect.Windows.ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.PublishRestrictionError"));
                return false;
            }

            return true;
        }
	}
}
