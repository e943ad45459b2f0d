/*
 * Wraps a Word markup tag that is either a bookmark or a content control, builds a GUID markup id
 * from the bookmark name or the control tag, and exposes one range for either kind. When both are
 * set, the bookmark wins for Range, and BookmarkRepresentsL1Tag checks whether the bookmark covers
 * the same content as the control.
 */
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.WordDesigner.Extensions;

namespace Briterel.Crossfire.WordDesigner
{
	public class WordMarkupLink
	{
		#region Public Properties
		public Bookmark Bookmark { get; private set; }
		public bool IsBookmarkLink { get { return Bookmark != null; } }

		public ContentControl SectionControl { get; private set; }
		/// <summary>
		/// True only when there is no bookmark, so a link built with both a bookmark and a control
		/// reports itself as a bookmark link.
		/// </summary>
		public bool IsContentControlLink { get { return SectionControl != null && Bookmark == null; } }

		public string MarkupId { get; private set; }

		public Range Range
		{
			get
			{
				if (IsBookmarkLink)
				{
					return Bookmark.Range;
				}
				else if (IsContentControlLink)
				{
					return SectionControl.Range;
				}

				return null;
			}
		}

		#region Range start and end

		public int Start
		{
			get
			{
				if (Range == null)
				{
					// With no range, Start reports int.MinValue and End reports int.MaxValue, so
					// any document position falls between them.
					return int.MinValue;
				}
				return Range.Start;
			}
		}

		public int End
		{
			get
			{
				if (Range == null)
				{
					return int.MaxValue;
				}
				return Range.End;
			}
		}
		#endregion
		#endregion


		#region Initializer
		public WordMarkupLink(Bookmark bookmark, ContentControl sectionControl)
		{
			this.Bookmark = bookmark;
			this.SectionControl = sectionControl;
			// The id comes from the bookmark name even though the section control is also kept.
			MarkupId = WordDesignDocument.ConvertBookmarkIdToGuid(this.Bookmark.Name).ToString();
		}

		public WordMarkupLink(ContentControl sectionControl)
		{
			SectionControl = sectionControl;
			MarkupId = WordDesignDocument.ConvertContentControlIdToGuid(this.SectionControl.Tag).ToString();
		}

		public bool BookmarkRepresentsL1Tag()
		{
			if (Bookmark == null || SectionControl == null)
			{
				return false;
			}

			Range sectionControlRange = SectionControl.Range;
			Range bookmarkRange = WordDesignDocument.ValidateSectionControlRange(Bookmark.Range, SectionControl);

			//the bookmark of the L1 tag might have the same range as the section control with 1-2 empty or
			//hidden paragraphs afterwards.  in that case, we need to pretend the L1 tag has a range that ends right before the paragraph
			if ((bookmarkRange.CompareTo(Bookmark.Range) != 0 && bookmarkRange.CompareTo(sectionControlRange) == 0) || sectionControlRange.CompareTo(Bookmark.Range) == 0)
			{
				return true;
			}

			return false;
		}
		#endregion
	}
}
