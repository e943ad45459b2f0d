/*
 * Holds a piece of region text, the value found in it and that value's position, and derives a
 * comparison string from them. The constructor rejects blank text, stores the three inputs, then
 * calls the subclass's ParseContext and keeps its result in CompareContext, so ParseContext runs
 * before any subclass constructor body and can rely only on these base properties.
 */
using System;
using System.Linq;
using Jalvono.MAX.Common.Utilities;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    public abstract class ContextTemplate
    {
        internal const char Space = ' ';

        /// <summary>
        /// Placeholders that subclasses substitute into the context text when building
        /// CompareContext.
        /// </summary>
        internal const string TagMarker = "{:VAL}";

        internal const string NumericMarker = "{:NUM}";

        internal const string MonthMarker = "{:MON}";

        public ContextTemplate(string regionContext, string taggableValue, int position)
        {
            if (String.IsNullOrEmpty(regionContext) || regionContext.Trim().Length == 0)
                throw new ArgumentNullException("regionContext");

            Context = regionContext;
            TaggableValue = taggableValue;
            Position = position;

            CompareContext = ParseContext();
        }

        public string Context { get; protected set; }

        public int Position { get; protected set; }

        public string TaggableValue { get; protected set; }

        public string CompareContext { get; protected set; }

        protected abstract string ParseContext();

        /// <summary>
        /// Blank or whitespace words return false; otherwise the whole word must equal one of
        /// DateUtilities.Months, ignoring case under the current culture, so text with punctuation
        /// attached does not match.
        /// </summary>
        protected static bool IsMonthName(string word)
        {
            if (String.IsNullOrEmpty(word) || word.Trim().Length == 0)
                return false;

            Func<string, bool> monthMatch =
                month => month.Equals(word, StringComparison.CurrentCultureIgnoreCase);

            var value = DateUtilities.Months.FirstOrDefault(monthMatch);
            return value != null;
        }
    }
}
