using Microsoft.Office.Interop.Word;
using System;
using System.Linq;

namespace Briterel.Crossfire.WordDesigner.Extensions
{
    public static class ParagraphExtensions
    {
        /// <summary>
        /// Determine if two Paragraph objects are the same
        /// </summary>
        public static bool EqualsValue(this Paragraph thisOne, Paragraph otherOne)
        {
            // A null receiver throws, but a null otherOne only returns false.
            if (thisOne == null) throw new ArgumentNullException("thisOne");

            // Compares by range position and text instead of object reference.
            return otherOne != null &&
                thisOne.Range.Start == otherOne.Range.Start &&
                thisOne.Range.End == otherOne.Range.End &&
                thisOne.Range.Text == otherOne.Range.Text;
        }


        /// <summary>
        /// Determine if paragraph is length zero
        /// </summary>
        public static bool IsEmpty(this Paragraph graf)
        {
            if (graf == null) throw new ArgumentNullException("graf");

            return String.IsNullOrEmpty(graf.Range.TextValue());
        }


        /// <summary>
        /// Determine if the paragraph is the last in content control
        /// </summary>
        public static bool IsLastInContentControl(this Paragraph graf)
        {
            if (graf == null) throw new ArgumentNullException("graf");

            // Returns early when the range has no content controls, so the scan below is skipped.
            if (graf.Range.ContentControls.Count == 0) return false;

            // True when any content control overlapping this paragraph ends with it.
            return graf.Range.ContentControls.Cast<ContentControl>()
                        .Where(cc => cc.Range.Paragraphs.Last.EqualsValue(graf))
                        .Any();
        }


        /// <summary>
        /// Sets the paragraph to a minimal size and no spaceing
        /// </summary>
        public static void Hide(this Paragraph graf)
        {
            if (graf == null) throw new ArgumentNullException("graf");

            graf.Range.Font.Size = 1;

            // The auto flags are cleared first so that automatic spacing does not override the
            // fixed zero values below.
            graf.Format.SpaceBeforeAuto = 0;
            graf.Format.SpaceAfterAuto = 0;
            graf.Format.SpaceBefore = 0;
            graf.Format.SpaceAfter = 0;
        }
    }
}
