/*
 * Finds numbers, dates and worded numbers in a selected Word range and turns each into a
 * WordParagraphNumberItem with its surrounding word context, appended to the inherited list.
 * ParseWordBlock runs the regex over the range text, then walks the matches in position order,
 * locating each one in the live document inside a working range that moves forward past every
 * accepted match. Single-token matches have their range snapped to a contained Briterel bookmark
 * or widened to word boundaries by AdjustTagBoundaries, and values under a tagging bookmark get
 * markup from the document. Revision display, track changes and hidden-bookmark visibility are put
 * back in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Utilities;
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.WordDesigner.Extensions;

namespace Briterel.Crossfire.WordDesigner
{
	public class WordParagraphNumbers : ClientParagraphNumbersBase
	{
		#region Private Variables
		/// <summary>
		/// Number of words the context range is extended to the left of a match, and later to the
		/// right.
		/// </summary>
		private readonly int ContextRangeToNavigateForFirstLevelHTMLBlockParsing = 16;
		/// <summary>
		/// How many words before and including the match are kept in the final context string.
		/// </summary>
		private readonly int ContextRangeFinalContextArrayCount = 8;

		/// <summary>
		/// Includes the no-break space, en dash and em dash alongside ASCII punctuation;
		/// FindSpaceOnLeft and FindSpaceOnRight stop at any of these.
		/// </summary>
		private readonly char[] WordSeparationCharacters =
		{
			' ', '\n', '\r', '\t', '\v', '.', ',', '?', '"', '\'', '-',
			'\u00a0', '–', '—'
		}; // used to find value boundaries
		/// <summary>
		/// Digits with optional comma-grouped thousands and an optional decimal part, e.g.
		/// "1,234.56"; used to pull the numeric part out of a single-token match.
		/// </summary>
		private static readonly Regex regexNumbericOnly = new Regex(@"\d+([,]?\d{3})*(\.\d+)?");
		#endregion

		public WordParagraphNumbers()
		{
		}


		/// <summary>
		/// Does nothing when the range has no text; otherwise it appends items to listNumericItems
		/// and never clears it.
		/// </summary>
		public void ParseWordBlock(Microsoft.Office.Interop.Word.Range selectedTxtRange, WordDesignDocument noteblock)
		{
			if (selectedTxtRange.Text == null)
			{
				return;
			}

			// The final revisions view and ShowRevisions are changed before Text is read, so the
			// scanned text and the searched ranges reflect the same view; each setting is restored
			// in finally.
			bool docTrackRevisions = selectedTxtRange.Document.ShowRevisions;
			WdRevisionsView origRevView = selectedTxtRange.Document.ActiveWindow.View.RevisionsView;
			bool origDocTrackEdits = noteblock.DocumentTrackChanges;
			if (docTrackRevisions)
			{
				selectedTxtRange.Document.ShowRevisions = false;
			}

			if (origRevView != WdRevisionsView.wdRevisionsViewFinal)
			{
				selectedTxtRange.Document.ActiveWindow.View.RevisionsView = WdRevisionsView.wdRevisionsViewFinal;
			}

			// Pumps pending Windows messages after the view change, before the text is read.
			System.Windows.Forms.Application.DoEvents();

			string strApproxContext = selectedTxtRange.Text;
			IEnumerable<Match> reqExMatches = this.GenerateReqExMatches(strApproxContext);

			// Hidden bookmarks are made visible so workingRange.Bookmarks and the later owner
			// lookup include them; visibility is turned off again in finally only if it was off.
			bool bookmarksHidden = selectedTxtRange.Document.Bookmarks.ShowHidden;
			if (!bookmarksHidden)
			{
				selectedTxtRange.Document.Bookmarks.ShowHidden = true;
			}

			// workingRange is a copy whose Start moves past each accepted match, so later searches
			// begin after earlier values.
			Range workingRange = selectedTxtRange.Duplicate;
			int originalRangeStart = workingRange.Start;
			int originalRangeEnd = workingRange.End;
			int prevMatchOffset = 0;
			Bookmarks bookmarks = workingRange.Bookmarks;
			// Briterel bookmark positions are recorded once, before any range moves;
			// AdjustTagBoundaries snaps values to them.
			List<BriterelBookMark> rvtBookmarks = new List<BriterelBookMark>();
			this.FilterBookmarks(bookmarks, ref rvtBookmarks);

			try
			{
				// matchPosition is the end offset of the current match in the original text;
				// workingRangePosition is the original-text offset where workingRange now starts,
				// updated only after an accepted match.
				int matchPosition = 0;
				int workingRangePosition = 0;
				foreach (Match match in reqExMatches)
				{
					if (workingRange.Text == null || workingRange.Text == "")
						break;

					Range txtRange = workingRange.Duplicate;
					string context = txtRange.Text;

					int valuePosition = -1;
					if (match.Captures.Count == 1 && match.Captures[0].Index > -1)
					{
						// Match indexes point into the original text but workingRange has been
						// shortened, so the index is shifted by the position workingRange starts at.
						valuePosition = match.Captures[0].Index - workingRangePosition;
						matchPosition = match.Captures[0].Index + match.Captures[0].Length;
					}

					string[] singleSpaceSeparator = { " " };
					// A match containing spaces, such as a worded number, takes the multi-word
					// branch; a single token takes the single-word branch.
					string[] splitMatchValue = match.Value.Split(singleSpaceSeparator, StringSplitOptions.RemoveEmptyEntries);

					Range context_match = null;

					#region Single "Words"

					if (splitMatchValue.Length == 1)
					{
						// Pulls the digits out of the token, e.g. "$1,200" yields "1,200"; when
						// nothing numeric is found, the whole match is used.
						Match split1Value = regexNumbericOnly.Match(match.Value.Trim());
						if (split1Value == null)
						{
							continue;
						}

						if (string.IsNullOrEmpty(split1Value.Value))
						{
							split1Value = match;
						}

						// Fallback when the match had no single capture: the value is located in
						// the current working text instead.
						if (valuePosition == -1)
						{
							valuePosition = context.IndexOf(split1Value.Value);
							matchPosition = valuePosition + split1Value.Value.Length;
						}

						//initiallize text range location to potential match
						txtRange.Start = txtRange.Start + valuePosition;

						//verify that match text exists at the location of the potential match
						Range check_split1Value = txtRange.Duplicate;
						if (check_split1Value.FindValue(split1Value.Value, true) == false)
						{
							continue;
						}

						// With End moved to workingRange.End, check_split1Value runs from its
						// start to the end of the working text, so startOffset counts the working
						// characters before it; e.g. working text of 15 chars and check text of 9
						// gives 6.
						check_split1Value.End = workingRange.End;
						var startOffset = workingRange.Text.Length - check_split1Value.Text.Length;
						// When the numeric part is shorter than the match, e.g. "1,200" inside
						// "$1,200", valuePosition shifts by its index within the match, here 1.
						if (split1Value.Length < match.Length)
						{
							valuePosition = valuePosition + match.Value.IndexOf(split1Value.Value);
						}

						// The match is kept only if the value sits exactly at the expected offset
						// and is also found from txtRange.
						if (startOffset != valuePosition || !txtRange.FindValue(split1Value.Value, true))
						{
							continue;
						}


						if (txtRange.Text == match.Value.Trim())
						{
							context_match = txtRange.Duplicate;
						}
						else // other logic was not able to tighten up boudaries
						{
							//handling for multi-lined text in word.
							int tryCount = 20;

							//move start if there are illegal chars we cannot match
							if (!match.Value.StartsWith(txtRange.Text))
							{
								// Widens the start one character at a time, at most 20 times,
								// until the match begins with the range text; the end is then
								// widened the same way.
								for (; tryCount > 0; tryCount--)
								{
									txtRange.MoveStart(WdUnits.wdCharacter, -1);
									//start by one char to the left, expanding text range
									if (match.Value.StartsWith(txtRange.Text))
									{
										break;
									}
								}
							}

							//move end if there are illegal chars we cannot match
							if (!match.Value.EndsWith(txtRange.Text))
							{
								tryCount = 20;
								for (; tryCount > 0; tryCount--)
								{
									txtRange.MoveEnd(WdUnits.wdCharacter, 1);
									//start by one char to the right, expanding text range
									if (match.Value.EndsWith(txtRange.Text))
									{
										break;
									}
								}
							}

							if (txtRange.Text != match.Value.Trim())
							{
								//didn't work, try next match
								continue;
							}

							context_match = txtRange.Duplicate;
						}
					} /* end of if words <= 1 */
					#endregion

					#region Multiple Words
					else
					{
						bool bSuccess = false;
						Range txtRange2 = txtRange.Duplicate;
						Range check_txtrange = txtRange2.Duplicate;

						// Finds the first word, then the last word within the span, and accepts
						// when the text between equals the match; otherwise it restarts just past
						// the first word, and stops once the remaining text is blank.
						while (!bSuccess)
						{
							if (check_txtrange.FindValue(splitMatchValue.First(), true))
							{
								txtRange2.Start = check_txtrange.Start;
							}

							check_txtrange.End = txtRange2.End;
							if (check_txtrange.FindValue(splitMatchValue.Last(), true))
							{
								check_txtrange.Start = txtRange2.Start;
							}

							if (string.Equals(check_txtrange.Text, match.Value))
							{
								bSuccess = true;
								txtRange.Start = check_txtrange.Start;
								txtRange.End = check_txtrange.End;
								context_match = txtRange.Duplicate;
							}
							else // not successful, loop again;
							{
								if (string.IsNullOrEmpty(check_txtrange.Text) ||
								    string.IsNullOrEmpty(check_txtrange.Text.Trim()))
								{
									break;
								}

								check_txtrange.FindValue(splitMatchValue.First(), true);
								txtRange2.Start = check_txtrange.End;
								check_txtrange.Start = txtRange2.Start;
								check_txtrange.End = txtRange2.End;
								if (string.IsNullOrEmpty(txtRange2.Text) || string.IsNullOrEmpty(txtRange2.Text.Trim()))
								{
									break;
								}
							}
						}
					}
					#endregion

					// Only a match located in the document produces an item; otherwise
					// workingRange stays where it was.
					if (context_match != null)
					{
						// Extends 16 words left, clamped so the context never reaches back into
						// text already consumed.
						context_match.MoveStart(WdUnits.wdWord, ContextRangeToNavigateForFirstLevelHTMLBlockParsing * -1);

						if (context_match.Start < workingRange.Start)
						{
							context_match.Start = workingRange.Start;
						}

						int fullContextLength = 0;
						if (!string.IsNullOrEmpty(context_match.Text))
						{
							fullContextLength = context_match.Text.Length;
							if (fullContextLength >= match.Value.Length)
							{
								fullContextLength = fullContextLength - match.Value.Length;
							}
						}

						if (!string.IsNullOrEmpty(context_match.Text))
						{
							// Newlines become spaces; the last 8 words, ending with the match, are
							// copied right-aligned into startToMatchArray, leaving leading null
							// slots when there are fewer, e.g. 3 words fill slots 5, 6 and 7.
							string[] singleSpaceSplit = (context_match.Text.Replace(Environment.NewLine, " "))
								.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);


							string[] startToMatchArray = new string[ContextRangeFinalContextArrayCount];
							int start = ContextRangeFinalContextArrayCount - 1;
							int startIndex = 0;
							if (singleSpaceSplit.Length > ContextRangeFinalContextArrayCount)
							{
								startIndex = singleSpaceSplit.Length - ContextRangeFinalContextArrayCount;
							}

							for (int i = singleSpaceSplit.Length - 1; i >= startIndex; i--)
							{
								startToMatchArray[start] = singleSpaceSplit[i];
								start -= 1;
							}

							singleSpaceSplit = null;
							// Searched from the end so an earlier repeat of the same value in the
							// left context is not picked.
							int StartMathPosition =
								(context_match.Text.Replace(Environment.NewLine, " ")).LastIndexOf(match.Value);

							// Extends 16 words right, clamped to workingRange.End; everything
							// after the match becomes the trailing context.
							context_match.MoveEnd(WdUnits.wdWord, ContextRangeToNavigateForFirstLevelHTMLBlockParsing);

							if (context_match.End > workingRange.End)
							{
								context_match.End = workingRange.End;
							}

							string[] matchToEndArray = new string[ContextRangeFinalContextArrayCount];
							string remainingMatchString =
								(context_match.Text.Replace(Environment.NewLine, " ")).Substring(
									StartMathPosition + match.Value.Length,
									(context_match.Text.Replace(Environment.NewLine, " ")).Length -
									(StartMathPosition + match.Value.Length));
							singleSpaceSplit = remainingMatchString.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

							string contextString = string.Empty;
							StringBuilder currcontext = new StringBuilder();

							// Null slots append nothing, but each slot still adds a separator, so
							// leading spaces appear; TrimStart below discounts them when the match
							// position is recomputed.
							for (int i = 0; i < startToMatchArray.Length; i++)
							{
								currcontext.Append(startToMatchArray[i]);
								if (i < startToMatchArray.Length - 1)
								{
									currcontext.Append(" ");
								}
							}

							StartMathPosition = (currcontext.ToString()).TrimStart().LastIndexOf(match.Value);

							currcontext.Append(remainingMatchString);
							contextString = currcontext.ToString().Trim();

							// matchPosition is passed as previousMatchOffset, so an end adjustment
							// there also moves matchPosition and through it the next
							// workingRangePosition.
							if (splitMatchValue.Length == 1)
							{
								AdjustTagBoundaries(ref txtRange, contextString, ref StartMathPosition, ref matchPosition,
									workingRange, rvtBookmarks, originalRangeStart, originalRangeEnd, ref prevMatchOffset);
							}

							WordParagraphNumberItem pnitem = null;
							try
							{
								// If construction throws, the match is skipped without advancing
								// workingRange.
								pnitem = new WordParagraphNumberItem(txtRange, contextString, StartMathPosition);
							}
							catch (Exception)
							{
								continue;
							}

							if (!string.IsNullOrEmpty(pnitem.Value))
							{
								string ownerId = string.Empty;
								string subOwnerId = string.Empty;
								// Bookmark visibility is forced on for this lookup and set back to
								// its value at this point.
								bool bookmarksHiddenCheck = txtRange.Document.Bookmarks.ShowHidden;
								try
								{
									txtRange.Document.Bookmarks.ShowHidden = true;
									if (txtRange.Bookmarks != null && txtRange.Bookmarks.Count > 0)
									{
										// The owner id comes from the first bookmark that spans
										// txtRange exactly or under Equals_LooseLogic.
										foreach (Bookmark bm in txtRange.Bookmarks)
										{
											if ((bm.Range.CompareTo(txtRange) == 0) ||
												(bm.Range.Equals_LooseLogic(txtRange)))
											{
												Guid idvalue = WordDesignDocument.ConvertBookmarkIdToGuid(bm.Name);
												ownerId = idvalue.ToString();
												break;
											}
										}

										// Checked when no owner bookmark matched and the value
										// lies in exactly one table: a bookmark covering that
										// table's whole range supplies the sub-owner id.
										if (string.IsNullOrEmpty(ownerId) && txtRange.Tables != null &&
											txtRange.Tables.Count == 1)
										{
											Range tableSideControls = txtRange.Tables[1].Range;
											if (tableSideControls.Bookmarks != null && tableSideControls.Bookmarks.Count > 0)
											{
												foreach (Bookmark item in tableSideControls.Bookmarks)
												{
													if (item.Range.Start == tableSideControls.Start &&
														item.Range.End == tableSideControls.End)
													{
														Guid idvalue = WordDesignDocument.ConvertBookmarkIdToGuid(item.Name);
														subOwnerId = idvalue.ToString();
														break;
													}
												}
											}
										}
									}
								}
								finally
								{
									txtRange.Document.Bookmarks.ShowHidden = bookmarksHiddenCheck;
								}

								// Markup is attached only when there is an owner id; cell-level
								// markup also needs a sub-owner id.
								if (!string.IsNullOrEmpty(ownerId))
								{
									if (!string.IsNullOrEmpty(subOwnerId))
									{
										pnitem.MyNuggetFolioCache = noteblock.GetCellLevelMarkup(subOwnerId, ownerId);
									}
									else
									{
										pnitem.MyNuggetFolioCache = noteblock.GetParagraphLevelMarkup(ownerId);
									}
								}


								// Items are added even when no markup was found.
								listNumericItems.Add(pnitem);
							}

							// Advances past this value so the next match is searched after it, and
							// records its original-text end for shifting later valuePositions.
							workingRange.Start = txtRange.End;
							workingRangePosition = matchPosition;
						}
					}
				}

				return;
			}
			catch (Exception ex)
			{
				return;
			}
			finally
			{
				// Each setting is put back only if it differs from the value read at entry.
				if (selectedTxtRange.Document.ShowRevisions != docTrackRevisions)
				{
					selectedTxtRange.Document.ShowRevisions = docTrackRevisions;
				}

				if (selectedTxtRange.Document.ActiveWindow.View.RevisionsView != origRevView)
				{
					selectedTxtRange.Document.ActiveWindow.View.RevisionsView = origRevView;
				}

				if (noteblock.DocumentTrackChanges != origDocTrackEdits)
				{
					noteblock.DocumentTrackChanges = origDocTrackEdits;
				}

				if (!bookmarksHidden)
				{
					selectedTxtRange.Document.Bookmarks.ShowHidden = false;
				}
			}

		}

		/// <summary>
		/// Records the start, end and text of each bookmark that IsBriterelBookmark accepts, as
		/// plain values.
		/// </summary>
		private void FilterBookmarks(Bookmarks bookmarks, ref List<BriterelBookMark> briterelBookMarks)
		{
			foreach (Bookmark bookmark in bookmarks)
			{
				if (WordDesignDocument.IsBriterelBookmark(bookmark))
				{
					briterelBookMarks.Add(new BriterelBookMark(bookmark.Start, bookmark.End, bookmark.Range.Text));
				}
			}
		}

		/// <summary>
		/// Returns with no change when a recorded bookmark covers txtRange exactly. The first
		/// shorter bookmark inside the range shrinks it to that bookmark, shifting valuePosition by
		/// the start change and previousMatchOffset by the end change. Otherwise the range grows to
		/// the nearest WordSeparationCharacters on each side in strContext.
		/// </summary>
		public void AdjustTagBoundaries(ref Range txtRange, string strContext, ref int valuePosition, ref int previousMatchOffset, Range workingRange, List<BriterelBookMark> bookmarks, int rangeStart, int rangeEnd, ref int currentEnd)
		{
			foreach (BriterelBookMark bm in bookmarks)
			{
				if (bm.Start == txtRange.Start && bm.End == txtRange.End)
				{
					return;
				}
				else if (bm.Text.Length < txtRange.Text.Length && bm.Start >= txtRange.Start && bm.End <= txtRange.End)
				{
					// E.g. a range from 100 to 110 with a bookmark from 102 to 108 moves Start by
					// 2, then End by -(110 - 108) = -2.
					int offset = bm.Start - txtRange.Start;
					if (offset != 0)
					{
						txtRange.MoveStart(WdUnits.wdCharacter, offset);
						valuePosition = valuePosition + offset;
					}

					offset = (txtRange.End - bm.End)*-1;
					if (offset != 0)
					{
						txtRange.MoveEnd(WdUnits.wdCharacter, offset);
						previousMatchOffset = previousMatchOffset + offset;
					}

					return;
				}
			}

			// If the character before the value is not a space, Start moves left to the nearest
			// separator; e.g. "USD$1,200 due" with the value at 4 gives FindSpaceOnLeft("USD$") =
			// 4, so valuePosition becomes 0.
			if (valuePosition > 0 && strContext.Substring(valuePosition - 1, 1) != " ")
			{
				int offset = -1 * FindSpaceOnLeft(strContext.Substring(0, valuePosition));
				if (offset != 0)
				{
					txtRange.MoveStart(WdUnits.wdCharacter, offset);
					valuePosition = valuePosition + offset;
				}
			}

			// If text follows and does not start with a space, End moves to the next separator;
			// e.g. trailing "USD due" gives 3.
			if ((strContext.Length - valuePosition - txtRange.Text.Length) > 0 && (strContext.Substring(valuePosition + txtRange.Text.Length, 1) != " "))
			{
				int offset = FindSpaceOnRight(strContext.Substring(valuePosition + txtRange.Text.Length,
					strContext.Length - valuePosition - txtRange.Text.Length));
				if (offset != 0)
				{
					txtRange.MoveEnd(WdUnits.wdCharacter, offset);
					previousMatchOffset = previousMatchOffset + offset;
				}
			}
		}

		/// <summary>
		/// Counts characters from the end of str back to the nearest separator; returns the full
		/// length if there is none.
		/// </summary>
		private int FindSpaceOnLeft(string str)
		{
			char[] strChars = str.ToCharArray();
			int pSpaceCounter = 0;
			for (int i = 0; i < strChars.Length; i++)
			{
				foreach (char s in WordSeparationCharacters)
				{
					if (strChars[strChars.Length - i - 1] == s)
					{
						return pSpaceCounter;
					}
				}

				pSpaceCounter++;
			}

			return pSpaceCounter;
		}

		/// <summary>
		/// Counts characters from the start of str up to the first separator; returns the full
		/// length if there is none.
		/// </summary>
		private int FindSpaceOnRight(string str)
		{
			char[] strChars = str.ToCharArray();
			int nSpaceCounter = 0;
			foreach (char nChar in strChars)
			{
				foreach (char s in WordSeparationCharacters)
				{
					if (nChar == s)
					{
						return nSpaceCounter;
					}
				}

				nSpaceCounter++;
			}

			return nSpaceCounter;
		}

		/// <summary>
		/// Returns the successful matches of the shared word-number and date regex in ascending
		/// index order, which the parse loop's forward-only offset tracking relies on.
		/// </summary>
		private IEnumerable<Match> GenerateReqExMatches(string inputText)
		{
			MatchCollection wordDatesAndCurrencies =
				WordToNumberConverter.RegexWordDatesAndWordNumbers.Matches(inputText);

			IEnumerable<Match> wordVerifiedMatches = wordDatesAndCurrencies.OfType<Match>().Where(m => m.Success);

			//order the matches by their positions
			return wordVerifiedMatches.OrderBy(p => p.Index);
		}

		/// <summary>
		/// True when the first character is an ASCII letter or digit; false for null or empty
		/// input.
		/// </summary>
		private bool IsAlphaNumeric(string strToCheck)
		{
			if (string.IsNullOrEmpty(strToCheck))
			{
				return false;
			}

			Regex objAlphaNumericPattern = new Regex("[^a-zA-Z0-9]");
			return (!objAlphaNumericPattern.IsMatch(strToCheck.Substring(0, 1)));
		}

		#region BriterelBookMark

		/// <summary>
		/// Snapshot of a bookmark's position and text, compared against txtRange in
		/// AdjustTagBoundaries.
		/// </summary>
		public class BriterelBookMark
		{
			public int Start { get; set; }
			public int End { get; set; }
			public string Text { get; set; }

			public BriterelBookMark(int start, int end, string text)
			{
				Start = start;
				End = end;
				Text = text;
			}
		}
		#endregion
	}
}
