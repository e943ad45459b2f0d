using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.WordDesigner.Extensions;

namespace Briterel.Crossfire.WordDesigner
{
	/// <summary>
	/// A numeric value found in Word, kept together with the range it came from and the text around
	/// it.
	/// </summary>
	public class WordParagraphNumberItem : ParagraphNumberItemBase
	{
		public Range ValueRange { get; set; }

		private string _textValue = string.Empty;
		public override string Value
		{
			get
			{
				return _textValue;
			}
			set
			{
				// Setting Value also writes the new text into the document through ValueRange.
				ValueRange.Text = _textValue = value;
			}
		}

		public WordParagraphNumberItem()
		{
		}

		public WordParagraphNumberItem(Range range, string strContext, int valuePosition)
		{
			ValueRange = range;
			_textValue = range.TextValue();
			ValuePosition = valuePosition;

			// When the normalized value differs from the raw text, the raw text in the context is
			// replaced, using valuePosition as the place to replace it.
			if (_textValue.Equals(range.Text, StringComparison.OrdinalIgnoreCase))
			{
				ValueContext = strContext;
			}
			else
			{
				StringBuilder sb = new StringBuilder(strContext);
				sb.Replace(range.Text, _textValue, valuePosition, range.Text.Length);
				ValueContext = sb.ToString();
			}

			StructuralContext = new NumericContextTemplate(strContext, Value, valuePosition);
		}

		public WordParagraphNumberItem(WordParagraphNumberItem copy)
		{
			// This throws if the source item has no folio cache.
			MyNuggetFolioCache = (DocumentNuggetFolioCache)copy.MyNuggetFolioCache.Clone();
			StructuralContext = new NumericContextTemplate(copy.StructuralContext.Context,
				copy.StructuralContext.TaggableValue, copy.StructuralContext.Position);
			ValueRange = copy.ValueRange;
			_textValue = copy._textValue;
			ValuePosition = copy.ValuePosition;
			ValueContext = copy.ValueContext;
		}

		public override void SelectValue()
		{
			ValueRange.Select();
		}

		/// <summary>
		/// Takes the current selection as the new value range and swaps the old value for the new
		/// one in ValueContext; only the first copy of the old value is replaced.
		/// </summary>
		public override void ResetValue()
		{
			//re-locate the tag - we cannot use the prior valuerange because it might have changed
			ValueRange = ValueRange.Document.Application.Selection.Range;

			//update the normalized Value
			string newValue = ValueRange.TextValue();

			//Replace the old value in the ValueContext with the new one because ValueContext is used for parsing.

			int valueStart = ValueContext.IndexOf(_textValue);
			if (valueStart >= 0)
			{
				StringBuilder sb = new StringBuilder(ValueContext);
				sb.Replace(_textValue, newValue, valueStart, _textValue.Length);
				ValueContext = sb.ToString();
			}
			_textValue = newValue;
		}

		public override string GetValueMarkupId()
		{
			return GetValueMarkupId(false);
		}

		/// <summary>
		/// The id of the tag (a GUID-named bookmark) over the value's range, or an empty string when
		/// the value is not tagged. With looseMatch, a bookmark that Equals_LooseLogic the range
		/// counts too, not only one over exactly the same span.
		/// </summary>
		public string GetValueMarkupId(bool looseMatch)
		{
			foreach (Bookmark bookmark in ValueRange.Bookmarks)
			{
				Range bookmarkRange = bookmark.Range;
				bool matches = looseMatch ? bookmarkRange.Equals_LooseLogic(ValueRange) : bookmarkRange.CompareTo(ValueRange) == 0;
				Guid markupId = WordDesignDocument.ConvertBookmarkIdToGuid(bookmark.Name);
				if (matches && markupId != Guid.Empty)
				{
					return markupId.ToString();
				}
			}

			return string.Empty;
		}
	}
}
