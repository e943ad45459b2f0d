/*
 * Reads and edits markup in a Word document through Office interop: bookmarks and content controls
 * whose names or tags convert to GUIDs, tied to the note block and content section model. Its
 * methods fall into four groups: listing markup ids in a range, tagging newly published Excel
 * tables, tracking the cursor against nearby markup while the user types, and checking and
 * applying cut, copy and paste. Several methods share the currentRangeStart/currentRangeEnd
 * window, which the FindNextMarkup methods set, RepositionBeginEndMarkers narrows and
 * IsUserWithinRange checks. IsCursorAtEndOfMarkup keeps its own cached position in
 * currentgoodTypingPos. Methods that change Bookmarks.ShowHidden, protection or ScreenUpdating put
 * them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Presenters;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using Jalvono.MAX.Common.Data.DocumentContent;
using WordDoc = Microsoft.Office.Interop.Word;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Briterel.Crossfire.WordDesigner.Extensions;

namespace Briterel.Crossfire.WordDesigner
{
	public partial class WordDesignDocument : IDesignDocument, INoteTagger
	{
		/// <summary>
		/// Returns markup GUID strings, sorted by MarkupInfo's own ordering; a null range gives an
		/// empty list. With includeOverlaps, every bookmark reported by range.Bookmarks counts.
		/// Without it, a bookmark must lie wholly inside the range, or the range must cover a whole
		/// content control whose tag matches the bookmark's spanning control. Content controls in
		/// the range are always added.
		/// </summary>
		protected List<string> GetOrderedMarkupIdsFromRange(WordDoc.Range range, bool includeOverlaps)
		{
			if (range == null)
			{
				return new List<string>();
			}

			// ShowHidden is changed below and restored in the finally block, but only when it was
			// off to begin with.
			var savedShowHiddenSetting = theDocument.Bookmarks.ShowHidden;
			try
			{
				var onlyCaptureRangeEqualsControlRange = false;
				var spanningScName = string.Empty;

				if (!includeOverlaps)
				{
					// When the range covers a whole control, that control's tag is kept so
					// bookmarks belonging to it can pass even if they extend past the range.
					if (IsRangeSpanningEntireContentControl(range))
					{
						onlyCaptureRangeEqualsControlRange = true;
						var rangeSc = GetParentSectionControl(range);
						spanningScName = rangeSc.Tag;
					}
				}

				var rangeStart = range.Start;
				var rangeEnd = range.End;

				// Turning ShowHidden on makes hidden bookmarks appear in range.Bookmarks, so
				// markup kept as hidden bookmarks is not missed.
				if (!savedShowHiddenSetting)
				{
					theDocument.Bookmarks.ShowHidden = true;
				}

				var markups = new List<MarkupInfo>();
				var bms = range.Bookmarks;
				foreach (WordDoc.Bookmark bm in bms)
				{
					var bkmkId = ConvertBookmarkIdToGuid(bm.Name);
					// Bookmarks whose names do not convert to a GUID are not markup and are
					// skipped.
					if (bkmkId == Guid.Empty)
					{
						continue;
					}

					var start = bm.Start;
					var end = bm.End;

					var useBK = false;
					if (includeOverlaps)
					{
						useBK = true;
					}
					else
					{
						// Example: for a range of 10–50, a bookmark at 12–40 is used. A bookmark
						// at 5–40 is used only through the spanning-control check below.
						useBK = start >= rangeStart && end <= rangeEnd;

						if (!useBK)
						{
							var bmRange = bm.Range;
							var rangeSc = GetSpanningContentControl(bmRange);
							if (onlyCaptureRangeEqualsControlRange && rangeSc != null)
							{
								var bmSCName = rangeSc.Tag;

								if (spanningScName == bmSCName)
								{
									useBK = true;
								}
							}
						}
					}

					if (useBK)
					{
						var mi = new MarkupInfo
						{
							MarkupId = bkmkId.ToString(),
							MarkupStart = start,
							MarkupEnd = end
						};
						markups.Add(mi);
					}
				}
				// Content controls get no position test, whatever includeOverlaps is; only a tag
				// that converts to a GUID is required.
				var scs = range.ContentControls;
				foreach (WordDoc.ContentControl sc in scs)
				{
					var scId = ConvertContentControlIdToGuid(sc.Tag);
					if (scId == Guid.Empty)
					{
						continue;
					}

					var scRange = sc.Range;
					var mi = new MarkupInfo
					{
						MarkupId = scId.ToString(),
						MarkupStart = scRange.Start,
						MarkupEnd = scRange.End
					};
					markups.Add(mi);
				}

				markups.Sort();

				return markups.Select(mi => mi.MarkupId).ToList();
			}
			finally
			{
				if (!savedShowHiddenSetting)
				{
					theDocument.Bookmarks.ShowHidden = savedShowHiddenSetting;
				}
			}
		}

		/// <summary>
		/// Wraps the whole new table in markup. The markup carries a cache whose ExcelLinkId is the
		/// published range name, and the resulting block id is stored on lwp.TableBlockId for
		/// ApplyRowColumnLevelBookmarks. On an exception it logs, copies the message to
		/// lwp.ErrorMessage and returns false.
		/// </summary>
		internal bool ApplyTableLevelBookmark(ExcelLinkWordPublish lwp)
		{
			var isSuccessful = true;
			try
			{
				// Add a NuggetFolioCache to the table.
				var tableCache = new DocumentNuggetFolioCache();
				DetailBlockKey blockKey;
				tableCache.ExcelLinkId = lwp.MyRangeName;
				ApplyMarkupToRange(lwp.NewTable.Range, tableCache, true, out blockKey);
				lwp.TableBlockId = blockKey.DetailBlockId;
			}
			catch (Exception e)
			{
				Logger.LogException(e, e.Message);
				isSuccessful = false;
				lwp.ErrorMessage = e.Message;
			}
			return isSuccessful;
		}

		/// <summary>
		/// Builds on the table markup. Each cell of the first row gets a column cache at (row 0,
		/// column index) and a bookmark over the cell. Each later row listed in lwp.RowIds gets a
		/// row cache at (row number, column 0) and a bookmark over the row. Failures are logged
		/// into lwp.ErrorMessage and return false.
		/// </summary>
		internal bool ApplyRowColumnLevelBookmarks(ExcelLinkWordPublish lwp)
		{
			var isSuccessful = true;
			try
			{
				ApplyTableLevelBookmark(lwp);

				// The lookup depends on ApplyTableLevelBookmark having registered a DetailTable
				// under lwp.TableBlockId; the as-cast gives null for any other block type.
				var table = MyNoteblockInfo.DetailLevelBlocks[lwp.TableBlockId] as DetailTable;
				var row = lwp.NewTable.Rows[1];
				var sheetKey = DocumentDataManager.TheMgr.GetOrCreateWordDocumentData(GetDocumentContainerIdentity()).GetActiveDesignSheetInfo().SheetKey;

				foreach (WordDoc.Cell cell in row.Cells)
				{
					var colInd = cell.ColumnIndex;
					// A column missing from lwp.ColIds still gets a cache and bookmark, with an
					// empty ExcelLinkId.
					var cfc = new DocumentNuggetFolioCache(0, colInd, sheetKey);
					var linkId = string.Empty;
					if (lwp.ColIds.ContainsKey(colInd))
					{
						linkId = lwp.ColIds[colInd];
					}
					cfc.ExcelLinkId = linkId;

					var outerCell = lwp.NewTable.Cell(1, colInd);
					table.SetNuggetFolioCache(cfc.Row, cfc.Column, cfc);

					var blockId = ConvertGuidToBookmarkId(cfc.Id);
					theDocument.Bookmarks.Add(blockId, outerCell.Range);
				}

				// Word rows are 1-based and row 1 was handled above. For a 4-row table, rows 2 to
				// 4 are checked, and a row absent from RowIds gets no cache or bookmark.
				for (var rowNum = 2; rowNum <= lwp.NewTable.Rows.Count; rowNum++)
				{
					var rfc = new DocumentNuggetFolioCache(rowNum, 0, sheetKey);
					var linkId = string.Empty;
					if (lwp.RowIds.ContainsKey(rowNum))
					{
						linkId = lwp.RowIds[rowNum];
						rfc.ExcelLinkId = linkId;
						var rowRange = lwp.NewTable.Rows[rowNum].Range;
						table.SetNuggetFolioCache(rfc.Row, rfc.Column, rfc);

						var blockId = ConvertGuidToBookmarkId(rfc.Id);
						theDocument.Bookmarks.Add(blockId, rowRange);
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogException(e, e.Message);
				isSuccessful = false;
				lwp.ErrorMessage = e.Message;
			}
			finally
			{
				// The undo stack is cleared whether or not tagging succeeded, so the user cannot
				// undo the added bookmarks one by one.
				theDocument.UndoClear();
			}

			return isSuccessful;
		}

		/// <summary>
		/// Shuts down dialogs first, then closes the underlying document without saving.
		/// vstoDocumentClosed stops a second Close call from unwiring events or closing again. Both
		/// document references are nulled even when the document was already closed.
		/// </summary>
		internal void Close()
		{
			var chooseSectionPresenter = GetCurrentDialogsClient();

			if (chooseSectionPresenter.IsShowingTaggingParagraph)
			{
				CloseDetailParagraphControl();
			}

			CloseLinkManager();

			if (vstoDocument != null)
			{
				if (!vstoDocumentClosed)
				{
					UnwireDocumentEvents();
					ClearReviewHighlighting(false);

					// The document is closed with wdDoNotSaveChanges, so unsaved edits are
					// discarded here.
					Object shouldSaveChanges = WordDoc.WdSaveOptions.wdDoNotSaveChanges;
					Object originalFormat = null;
					Object routeDocument = null;
					vstoDocument.Close(ref shouldSaveChanges, ref originalFormat, ref routeDocument);
					vstoDocumentClosed = true;
				}

				vstoDocument = null;
				theDocument = null;
			}
		}

		/// <summary>
		/// Removes all markup in the range of the current selected section.
		/// This is done to remove any markup the user created manually, so we don't
		/// end up with duplicate IDs
		/// </summary>
		internal void RemoveMarkupInSelectedSection(WordDoc.ContentControl ctrl)
		{
			if (ctrl == null || ctrl.Tag == null)
			{
				return;
			}

			// Controls whose tag does not convert to a GUID carry no markup of ours and are left
			// alone.
			var controlId = ConvertContentControlIdToGuid(ctrl.Tag);
			if (controlId.Equals(Guid.Empty))
			{
				return;
			}

			try
			{
				var outSectionInfo = this.GetSelectedSectionAndBlockIds(ctrl.Range);

				foreach (var sectionInfo in outSectionInfo)
				{
					// Only ids registered in DetailLevelBlocks are removed. Any exception is
					// logged and swallowed, so removal may stop part way.
					if (this.MyNoteblockInfo.DetailLevelBlocks.ContainsKey(sectionInfo.BookmarkGuid))
					{
						var oDetailKey = new DetailBlockKey()
						{
							DetailBlockId = sectionInfo.BookmarkGuid
						};
						this.RemoveMarkupWithoutUpdatingContent(oDetailKey);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
		}

		/// <summary>
		/// The Count test on oRange only decides whether to search at all. The loop then walks
		/// every control in the whole document and keeps those lying fully inside oRange whose tag
		/// maps to a known ContentSection, in the order of the document's collection.
		/// </summary>
		internal List<ContentSection> GetContentSectionsInRange(WordDoc.Range oRange, List<ContentSection> oContentSections)
		{
			List<ContentSection> returnContentSections = new List<ContentSection>();
			if (oRange.ContentControls != null && oRange.ContentControls.Count > 0)
			{
				foreach (WordDoc.ContentControl contentControl in theDocument.ContentControls)
				{
					if (contentControl.Tag != null && contentControl.Range.Start >= oRange.Start && contentControl.Range.End <= oRange.End)
					{
						Guid contentControlId = ConvertContentControlIdToGuid(contentControl.Tag);

						if (contentControlId != Guid.Empty)
						{
							ContentSection contentSection = this.FindContentSection(oContentSections, contentControlId);
							if (contentSection != null)
							{
								returnContentSections.Add(contentSection);
							}
						}
					}
				}
			}
			return returnContentSections;
		}

		internal void RepositionBeginEndMarkers(bool isBackspace, int leftSide, int rightSide)
		{
			// Each call pulls the window end back one character; a window of 100–120 becomes
			// 100–119.
			currentRangeEnd -= 1;
		}

		/// <summary>
		/// Resets the window to the cursor end, looks up to BUFFER_LENGTH characters to the right,
		/// and treats the lookup result as a length. Example: End 200 and preview 15 give a window
		/// of 200–214.
		/// </summary>
		internal int FindNextMarkupOnRight(WordDoc.Range current)
		{
			var left = current.Duplicate;
			currentRangeStart = currentRangeEnd = current.End;
			left.End += BUFFER_LENGTH;
			var preview = FindRangeOfFirstOrLastMarkupInRange(left, true);
			currentRangeEnd = currentRangeStart + preview - 1;
			return preview;
		}

		/// <summary>
		/// The window end stays at the cursor end, and a positive preview is reduced by one before
		/// the start is set. Example: End 200 and preview 15 (reduced to 14) give start 185; a
		/// preview of 0 gives start 199.
		/// </summary>
		internal int FindNextMarkupOnLeft(WordDoc.Range current)
		{
			var left = current.Duplicate;
			currentRangeStart = currentRangeEnd = current.End;
			left.Start -= BUFFER_LENGTH;
			var preview = FindRangeOfFirstOrLastMarkupInRange(left, false);
			preview = preview > 0 ? preview - 1 : preview;
			currentRangeStart = currentRangeEnd - preview - 1;
			return preview;
		}

		internal WordDoc.Range GetCurrentLocation()
		{
			// Moving a duplicate back and forward one character leaves a collapsed range near the
			// cursor without altering the user's selection.
			WordDoc.Range location = theDocument.Application.Selection.Range.Duplicate;
			location.Move(WordDoc.WdUnits.wdCharacter, -1);
			location.Move(WordDoc.WdUnits.wdCharacter, 1);
			return location;
		}

		/// <summary>
		/// The cursor start must lie inside the window, inclusive at both ends. For a held key the
		/// test is stricter. Example with a window of 100–120: a held Backspace at 101 returns
		/// false, and a held Delete with End 120 returns false.
		/// </summary>
		internal bool IsUserWithinRange(out WordDoc.Range current, int currentKey, bool isRepeatingKey)
		{
			current = GetCurrentLocation();
			if (!(current.Start >= currentRangeStart & current.Start <= currentRangeEnd))
			{
				return false;
			}
			if (isRepeatingKey)
			{
				switch (currentKey)
				{
					// A held Backspace stops within two characters of the window start.
					case (int)Win32.VirtualKey.VK_BACK:
						if (current.Start - currentRangeStart < 2)
						{
							return false;
						}
						break;
					// A held Delete stops once the cursor reaches the window end.
					case (int)Win32.VirtualKey.VK_DELETE:
						if (currentRangeEnd - current.End < 1)
						{
							return false;
						}
						break;
				}
			}
			return true;
		}

		internal void ClearKeyboardBuffer()
		{
			MSG removedMessage;
			// The empty loop body keeps calling PeekMessage over this message range until it
			// reports no message left.
			do { } while (PeekMessage(out removedMessage, 0, 0x100, 0x109, 1));
		}

		/// <summary>
		/// True only for an insertion point whose preceding character belongs to a markup link
		/// whose text is at most one character long.
		/// </summary>
		internal bool IsCursorAtLastCharacterInMarkup()
		{
			if (theDocument.Application.Selection.Type != WordDoc.WdSelectionType.wdSelectionIP)
			{
				// verify our insertion point is indeed a cursor
				return false;
			}

			var curLoc = GetCurrentLocation();
			var preLoc = curLoc.Duplicate;
			preLoc.Move(WordDoc.WdUnits.wdCharacter, -1);

			var parent = GetParentMarkupLink(preLoc);
			if (parent == null)
			{
				return false;
			}
			if (parent.Range.Text.Length > 1)
			{
				return false;
			}
			return true;
		}

		internal bool IsCursorAtEndOfMarkup()
		{
			return IsCursorAtEndOfMarkup(false);
		}

		/// <summary>
		/// currentgoodTypingPos caches a position already known not to be a markup end. Typing
		/// forward one character at a time just advances the cache and skips the markup lookup.
		/// When setcurrentgoodTypingPos is true, a negative lookup also stores the cursor position
		/// in the cache.
		/// </summary>
		internal bool IsCursorAtEndOfMarkup(bool setcurrentgoodTypingPos)
		{

			if (theDocument.Application.Selection.Type != WordDoc.WdSelectionType.wdSelectionIP)
			{
				// verify our insertion point is indeed a cursor
				return false;
			}

			var curLoc = theDocument.Application.Selection.Range.Duplicate;
			curLoc.Move(WordDoc.WdUnits.wdCharacter, -1);
			curLoc.Move(WordDoc.WdUnits.wdCharacter, 1);
			var selStartLoc = curLoc.Duplicate;
			selStartLoc.MoveStart(WordDoc.WdUnits.wdCharacter, -1);
			// A preceding end-of-cell mark means the cursor sits at a table cell boundary, which
			// is never reported as a markup end.
			if (!string.IsNullOrEmpty(selStartLoc.Text) && selStartLoc.Text.Equals("\r\a"))
			{
				return false;
			}
			var preLoc = curLoc.Duplicate;
			preLoc.Move(WordDoc.WdUnits.wdCharacter, -1);
			int curEnd = curLoc.End;

			if (curEnd == currentgoodTypingPos)
			{
				return false;
			}

			// Example: cache 300 and cursor end 301 make the cache 301 and return false, without a
			// markup lookup.
			if (curEnd == currentgoodTypingPos + 1)
			{
				currentgoodTypingPos++;
				return false;
			}

			var parent = GetParentMarkupLink(preLoc);
			if (parent == null)
			{
				if (setcurrentgoodTypingPos)
					currentgoodTypingPos = curEnd;
				return false;
			}
			// True only when the markup holding the previous character ends exactly at the cursor.
			if (parent.End != curEnd)
			{
				if (setcurrentgoodTypingPos)
					currentgoodTypingPos = curEnd;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Mirrors IsCursorAtEndOfMarkup on the following character: true when the markup
		/// containing it starts exactly at the cursor. No cache is used.
		/// </summary>
		internal bool IsCursorAtBeginningOfMarkup()
		{
			if (theDocument.Application.Selection.Type != WordDoc.WdSelectionType.wdSelectionIP)
			{
				// verify our insertion point is indeed a cursor
				return false;
			}

			var curLoc = theDocument.Application.Selection.Range.Duplicate;
			curLoc.Move(WordDoc.WdUnits.wdCharacter, -1);
			curLoc.Move(WordDoc.WdUnits.wdCharacter, 1);
			var selStartLoc = curLoc.Duplicate;
			selStartLoc.MoveStart(WordDoc.WdUnits.wdCharacter, -1);
			if (!string.IsNullOrEmpty(selStartLoc.Text) && selStartLoc.Text.Equals("\r\a"))
			{
				return false;
			}
			var nxtLoc = curLoc.Duplicate;
			nxtLoc.Move(WordDoc.WdUnits.wdCharacter, 1);

			var parent = GetParentMarkupLink(nxtLoc);
			if (parent == null)
			{
				return false;
			}
			if (parent.Start != curLoc.Start)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Applies only when the selection touches exactly one table that lies in markup. True when
		/// the selection's first row is the table's first row, starts at the markup start, and the
		/// selection does not compare equal to the markup's whole range.
		/// </summary>
		internal bool DoesSelectionIncludeHiddenHeaderRow()
		{
			var includesHiddenHeaderRow = false;

			var sel = theDocument.Application.Selection.Range;

			if (sel.Tables.Count == 1)
			{
				var markupLink = GetParentMarkupLink(sel.Tables[1].Range);
				if (markupLink != null)
				{
					var tableStart = markupLink.Start;
					includesHiddenHeaderRow =
						sel.Rows != null &&
						sel.Rows.Count > 0 &&
						sel.Rows[1].Previous == null &&
						sel.Rows[1].Range.Start == tableStart &&
						markupLink.Range.CompareTo(sel) != 0;
				}
			}

			return includesHiddenHeaderRow;
		}
		/// <summary>
		/// Runs three checks in order and stops at the first failure, showing its message. An empty
		/// selection is reported before a locked section, and a locked section before a hidden
		/// header row.
		/// </summary>
		internal bool PerformPreCutValidations()
		{
			if (!IsTextSelected())
			{
				ApplicationMessageBox.Show(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.NothingSelectedForCut"));
				return false;
			}

			var checkedOutUserName = string.Empty;
			var checkedOutUserEmailAddress = string.Empty;
			if (IsSelectionPartOfLockedSection(out checkedOutUserName, out checkedOutUserEmailAddress))
			{
				ApplicationMessageBox.Show(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.CutOnLockedSection"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			if (theDocument.Application.Selection.Type == WordDoc.WdSelectionType.wdSelectionRow &&
				DoesSelectionIncludeHiddenHeaderRow())
			{
				ApplicationMessageBox.Show(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.TableCannotRemoveHeaderRow"));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Refuses the paste when the section is checked out by another user, when it is locked, or
		/// when the selection spans sections. It then warns about markup that would be orphaned,
		/// pastes, and re-parents the pasted content sections, collecting every changed section in
		/// affectedContentSections.
		/// </summary>
		internal bool PerformPasteAfterCut(List<ContentSection> oContentSections, out List<ContentSection> affectedContentSections, out List<OrphanedItem> orphanedItems)
		{
			orphanedItems = new List<OrphanedItem>();
			affectedContentSections = new List<ContentSection>();

			var checkedOutUserName = string.Empty;
			var checkedOutUserEmailAddress = string.Empty;
			if (IsSelectionPartOfCheckedOutSection(oContentSections, out checkedOutUserEmailAddress, out checkedOutUserName))
			{
				var pasteErrorMessage = string.Format(CultureInfo.CurrentCulture, WordStrings.PasteLinkErrorCheckedOutByOtherUser, checkedOutUserName, checkedOutUserEmailAddress);
				ApplicationMessageBox.Show(pasteErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			checkedOutUserName = string.Empty;
			if (IsSelectionPartOfLockedSection(out checkedOutUserName, out checkedOutUserEmailAddress))
			{
				var pasteErrorMessage = string.Format(CultureInfo.CurrentCulture, WordStrings.PasteLinkErrorNotCheckedOut, checkedOutUserName);
				ApplicationMessageBox.Show(pasteErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			if (CurrentSelectionSpansMultipleSections())
			{
				ApplicationMessageBox.Show(WordStrings.PasteLinkErrorMultipleSections, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
			}

			var selectionRange = theDocument.Application.Selection.Range;

			// Orphaned markup is computed before pasting, while the selection still holds the
			// content the paste will replace.
			orphanedItems = GetAllMarkupThatWillBeOrphanedInSelection(oContentSections, null);

			if (orphanedItems.Count > 0)
			{
				var confirmDeleteMessage = StringResourceUtility.GetString("Crossfire.DeleteContent.ConfirmDeleteTagged");
				if (ApplicationMessageBox.Show(confirmDeleteMessage, MessageBoxButtons.YesNo) != DialogResult.Yes)
				{
					return false;
				}
			}

			// Paste the clipboard content
			object selStart = selectionRange.Start;
			object selEnd = selectionRange.End;
			// A separate range is pasted into because Range.Paste expands the range to the pasted
			// content. The parent lookup and section search below depend on that.
			var pasteRange = theDocument.Range(ref selStart, ref selEnd);

			try
			{
				pasteRange.Paste();
			}
			catch (Exception e)
			{
				Logger.LogException(e);
				return false;
			}

			var newParentId = string.Empty;
			// If the user pasted the section in another section as a child lets update the parentId
			newParentId = this.GetParentSectionId(pasteRange);

			List<ContentSection> pastedSections = GetContentSectionsInRange(pasteRange, oContentSections);
			if (pastedSections.Count == 0)
			{
				// Nothing pasted so nothing more to do.
				return true;
			}

			// Sections whose parent was pasted with them are skipped, since they move with that
			// parent. Example: a section with ParentId A pasted into B is removed from A's
			// children, gets ParentId B and an index within B, and is added to B.Children. A and B
			// are both reported as affected.
			foreach (ContentSection oSection in pastedSections)
			{
				if (!string.IsNullOrEmpty(oSection.ParentId))
				{
					// Check to make sure that this is not a top level pasted section.
					// These pasted sections will have the parint ID set accordingly
					var parentSection = pastedSections.FirstOrDefault(item => item.RecId == new Guid(oSection.ParentId));
					if (parentSection != null)
					{
						continue;
					}
				}
				// Check to see if the user has pasted the section outside of any Containing section
				// If so we have to remove it from its previous section and reset the Parent ID to empty
				if (!string.IsNullOrEmpty(oSection.ParentId) && string.Compare(oSection.ParentId, newParentId) != 0)
				{
					List<ContentSection> removedChild;
					RemoveContentSectionAsAChild(oContentSections, oSection, out removedChild);
					affectedContentSections.AddRange(removedChild);

				}
				if (!string.IsNullOrEmpty(newParentId) && oSection.ParentId != newParentId)
				{
					// Check to se if the user has pasted the section previouslly copies as a child section 
					// into a APparently a new Parent ID/Section 
					oSection.ParentId = newParentId;
					var parentContentSection = FindContentSection(oContentSections, new Guid(newParentId));
					WordDoc.ContentControl control = null;
					control = GetContentSectionControl(ConvertGuidToContentControlId(new Guid(newParentId)));
					oSection.Index = GetControlIndex(pasteRange, control);
					parentContentSection.Children.Add(oSection);
					affectedContentSections.Add(parentContentSection);
				}
				if (!string.IsNullOrEmpty(newParentId) && oSection.ParentId == newParentId)
				{
					// Check to se if the user has pasted the section previouslly copies as a child section 
					// into the same Parent ID/Section 
					oSection.ParentId = newParentId;
					var parentContentSection = FindContentSection(oContentSections, new Guid(newParentId));
					WordDoc.ContentControl control = null;
					control = GetContentSectionControl(ConvertGuidToContentControlId(new Guid(newParentId)));
					oSection.Index = GetControlIndex(pasteRange, control);
					affectedContentSections.Add(parentContentSection);
				}

				affectedContentSections.Add(oSection);
			}

			// Distinct removes repeats, such as a parent added once for each pasted child.
			affectedContentSections = affectedContentSections.Distinct().ToList();

			return true;
		}

		/// <summary>
		/// Confirms first when the selection contains or spans markup, and only then computes
		/// orphaned items; otherwise orphanedItems stays null. After pasting, every content control
		/// in the pasted range is deleted with Delete(false), which keeps its contents. Critical
		/// exceptions are not caught.
		/// </summary>
		internal bool PerformPasteAfterCopy(DocumentContainerIdentity documentContainerId, out List<OrphanedItem> orphanedItems)
		{
			var selectionRange = theDocument.Application.Selection.Range;
			orphanedItems = null;
			try
			{
				var containsMarkup = DoesSelectionContainMarkup();
				var spansMarkup = DoesSelectionSpanMarkup();

				if (containsMarkup || spansMarkup)
				{
					var confirmDeleteMessage = StringResourceUtility.GetString("Crossfire.DeleteContent.ConfirmDeleteTagged");
					if (ApplicationMessageBox.Show(confirmDeleteMessage, MessageBoxButtons.YesNo) != DialogResult.Yes)
					{
						return false;
					}

					var oContentSections = DocumentDataManager.TheMgr.GetContentSections(documentContainerId);
					orphanedItems = GetAllMarkupThatWillBeOrphanedInSelection(oContentSections, null);
				}
				selectionRange.Paste();
			}
			catch (Exception ex) when (!ex.IsCriticalException())
			{
				Logger.LogException(ex);
				return false;
			}

			// The controls are copied into a list first, because deleting from the live collection
			// while enumerating it would shift it.
			foreach (WordDoc.ContentControl control in selectionRange.ContentControls.Cast<WordDoc.ContentControl>().ToList())
			{
				control.Delete(false);
			}

			return true;
		}

		internal bool IsSelectionPartOfLockedSection()
		{
			var checkedOutUserName = string.Empty;
			var checkedOutUserEmailAddress = string.Empty;

			return IsSelectionPartOfLockedSection(out checkedOutUserName, out checkedOutUserEmailAddress);
		}

		/// <summary>
		/// Compares the parent section ids of the selection's start and end points. Either point
		/// lying outside any section while the other is inside, or two different ids compared
		/// case-insensitively, counts as spanning.
		/// </summary>
		private bool CurrentSelectionSpansMultipleSections()
		{
			var selection = theDocument.Application.Selection.Range;
			var selectionStart = selection.Duplicate;
			var selectionEnd = selection.Duplicate;

			selectionStart.Collapse(WordDoc.WdCollapseDirection.wdCollapseStart);

			// For a paragraph selection the end point is stepped back one character, so the
			// trailing paragraph mark does not decide which section the end is in.
			if (IsParagraphRange(selectionEnd))
			{
				selectionEnd.Collapse(WordDoc.WdCollapseDirection.wdCollapseEnd);
				selectionEnd.MoveEnd(WordDoc.WdUnits.wdCharacter, -1);
			}
			else
			{
				selectionEnd.Collapse(WordDoc.WdCollapseDirection.wdCollapseEnd);
			}

			var selStart = string.Empty;
			selStart = this.GetParentSectionId(selectionStart);

			var selEnd = string.Empty;
			selEnd = this.GetParentSectionId(selectionEnd);

			if (string.IsNullOrEmpty(selStart) && !string.IsNullOrEmpty(selEnd)) return true;
			if (!string.IsNullOrEmpty(selStart) && string.IsNullOrEmpty(selEnd)) return true;
			if (!string.IsNullOrEmpty(selStart) && !string.IsNullOrEmpty(selEnd) &&
				(string.Compare(selStart, selEnd, true) != 0))
				return true;

			return false;
		}

		/// <summary>
		/// Returns false without changes unless the selection is an insertion point. It writes
		/// newValue through location.Text, then empties a one-character range placed after it with
		/// Move and MoveEnd. Finally it selects the new text, or places the cursor after it when
		/// selectValue is false.
		/// </summary>
		internal bool ReplaceCharacterPreceedingCoursor(string newValue, bool selectValue)
		{
			if (theDocument.Application.Selection.Type != WordDoc.WdSelectionType.wdSelectionIP)
			{
				// verify our insertion point is indeed a cursor
				return false;
			}
			var location = theDocument.Application.Selection.Range;
			location.Move(WordDoc.WdUnits.wdCharacter, -1);
			location.Text = newValue;
			var afterinsert = location.Duplicate;
			afterinsert.Move(WordDoc.WdUnits.wdCharacter, 1);
			afterinsert.MoveEnd(WordDoc.WdUnits.wdCharacter, 1);
			afterinsert.Text = string.Empty;
			if (!selectValue)
			{
				location.Collapse(WordDoc.WdCollapseDirection.wdCollapseEnd);
			}
			location.Select();
			return true;
		}

		/// <summary>
		/// Same steps as ReplaceCharacterPreceedingCoursor, on a caller-supplied range shifted by
		/// relativePosition. The insertion-point check is made on the document selection, not on
		/// location.
		/// </summary>
		internal void ReplaceTextAtLocation(WordDoc.Range location, string newText, int relativePosition = 0, bool selectValue = true)
		{
			if (theDocument.Application.Selection.Type != WordDoc.WdSelectionType.wdSelectionIP)
			{
				// verify our insertion point is indeed a cursor
				return;
			}
			location.Move(WordDoc.WdUnits.wdCharacter, relativePosition);
			location.Text = newText;
			var afterinsert = location.Duplicate;
			afterinsert.Move(WordDoc.WdUnits.wdCharacter, 1);
			afterinsert.MoveEnd(WordDoc.WdUnits.wdCharacter, 1);
			afterinsert.Text = string.Empty;
			if (!selectValue)
			{
				location.Collapse(WordDoc.WdCollapseDirection.wdCollapseEnd);
			}
			location.Select();
		}

		/// <summary>
		/// Appends value only when the character before the range belongs to a bookmark-based
		/// markup link; otherwise it returns false without inserting. The bookmark end is then
		/// moved to the new range end. Example: for a range ending at 50 and value "abc",
		/// InsertAfter extends the range to 53 and the bookmark's End becomes 53.
		/// </summary>
		internal bool AppendContentToTaggedRegion(WordDoc.Range range, string value)
		{
			var savedShowHiddenSetting = theDocument.Bookmarks.ShowHidden;
			var wasProtected = this.IsProtected();
			var saveScreenUpdating = ScreenUpdating;
			try
			{
				var lastCharacter = range.Duplicate;
				lastCharacter.Move(WordDoc.WdUnits.wdCharacter, -1);
				var parent = this.GetParentMarkupLink(lastCharacter);
				if (parent == null || !parent.IsBookmarkLink)
				{
					return false;
				}

				try
				{
					range.InsertAfter(value);
				}
				catch (COMException)
				{
					// On a protected document the insert is retried after unprotecting, with
					// screen updating off. If the document was not protected, the exception is
					// swallowed and the steps below still run.
					if (wasProtected)
					{
						ScreenUpdating = false;
						this.Unprotect();
						range.InsertAfter(value);
					}
				}
				if (!savedShowHiddenSetting)
				{
					theDocument.Bookmarks.ShowHidden = true;
				}

				// Hidden bookmarks must be visible here, which is why ShowHidden was switched on
				// just above.
				parent.Bookmark.End = range.End;
				range.Collapse(WordDoc.WdCollapseDirection.wdCollapseEnd);
				range.Select();
			}
			finally
			{
				if (!savedShowHiddenSetting)
				{
					theDocument.Bookmarks.ShowHidden = savedShowHiddenSetting;
				}
				// Protection is restored only if it was on before and is now off. Screen updating
				// is turned back on only if it was on before.
				if (wasProtected && !IsProtected())
				{
					this.Protect();
				}
				if (saveScreenUpdating)
				{
					ScreenUpdating = true;
				}
			}

			return true;
		}
	}
}
