/*
 * Turns a region's text into a comparison template by replacing number-like words with
 * placeholders. ParseContext, called from the base constructor, marks the match at Position with
 * TagMarker, every other match with NumericMarker, then each space-separated month name with
 * MonthMarker.
 */
using System;
using System.Diagnostics;
using Jalvono.MAX.Common.Utilities;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    [Serializable]
    public sealed class NumericContextTemplate : ContextTemplate
    {
        public NumericContextTemplate(string regionContext, string taggableValue, int position) : base(regionContext, taggableValue, position)
        {
        }

        protected override string ParseContext()
        {
            Stopwatch sw = Stopwatch.StartNew();

            string result = Context;
            // Count 1 with start Position rewrites only the first match at or after Position as
            // the tagged value; the next pass turns all remaining matches into NumericMarker.
            result = WordToNumberConverter.RegexWordDatesAndWordNumbers.Replace(result, TagMarker, 1, Position);
            result = WordToNumberConverter.RegexWordDatesAndWordNumbers.Replace(result, NumericMarker);

            var splits = result.Split(Space);
            foreach (string split in splits)
            {
                // String.Replace swaps every occurrence of the word in the text, not only this
                // split.
                if (IsMonthName(split))
                    result = result.Replace(split, MonthMarker);
            }

            if (String.IsNullOrEmpty(Context) || String.IsNullOrEmpty(result))
            {
                Trace.WriteLine("WARNING:NumericContextTemplate.ParseContext()");
                Trace.IndentLevel++;
                const string warningFormat = "WARNING: {0}:{1}";
                Trace.WriteLine(String.Format(warningFormat, "Value", TaggableValue));
                Trace.WriteLine(String.Format(warningFormat, "Context", Context));
                Trace.WriteLine(String.Format(warningFormat, "Structural Context", CompareContext));
                Trace.IndentLevel--;
            }
            return result;
        }
    }
}
