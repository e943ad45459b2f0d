/*
 * Translates ExcelColor values into what the picker needs: a System.Drawing color for the swatch
 * and a display name from the Strings class. Both switches cover the same eighteen values,
 * including VeryLightBlue and OliveGreen, which the palette does not offer. Anything else, NoFill
 * included, falls to the default branch. A new enum value needs a case in both methods, or it gets
 * Color.Empty and the NoFill text.
 */
namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    using System.Drawing;

    public static class ExcelColorExtensions
    {
        /// <summary>
        /// Several names do not match the drawing color directly: BrightGreen becomes SpringGreen,
        /// DarkYellow becomes Yellow, Gray25 becomes LightGray and Gray50 becomes DarkGray.
        /// </summary>
        public static Color ToColor(this ExcelColor color)
        {
            switch (color)
            {
                case ExcelColor.Black:
                    return Color.Black;

                case ExcelColor.BrightGreen:
                    return Color.SpringGreen;

                case ExcelColor.DarkBlue:
                    return Color.DarkBlue;

                case ExcelColor.DarkRed:
                    return Color.DarkRed;

                case ExcelColor.DarkYellow:
                    return Color.Yellow;

                case ExcelColor.Gray25:
                    return Color.LightGray;

                case ExcelColor.Gray50:
                    return Color.DarkGray;

                case ExcelColor.DarkGreen:
                    return Color.DarkGreen;

                case ExcelColor.LightBlue:
                    return Color.LightBlue;

                case ExcelColor.Pink:
                    return Color.Pink;

                case ExcelColor.Red:
                    return Color.Red;

                case ExcelColor.Teal:
                    return Color.Teal;

                case ExcelColor.Turquoise:
                    return Color.Turquoise;

                case ExcelColor.Violet:
                    return Color.Violet;

                case ExcelColor.White:
                    return Color.White;

                case ExcelColor.LightYellow:
                    return Color.LightYellow;

                case ExcelColor.VeryLightBlue:
                    return Color.LightSkyBlue;

                case ExcelColor.OliveGreen:
                    return Color.Olive;

                // Color.Empty, not an exception, is the result for NoFill and any unlisted value.
                // Its IsEmpty is true, which lets callers tell it apart from a real color.
                default:
                    return Color.Empty;
            }
        }

        public static string ToStringValue(this ExcelColor color)
        {
            switch (color)
            {
                case ExcelColor.Black:
                    return Strings.Black;

                case ExcelColor.BrightGreen:
                    return Strings.BrightGreen;

                case ExcelColor.DarkBlue:
                    return Strings.DarkBlue;

                case ExcelColor.DarkRed:
                    return Strings.DarkRed;

                // DarkYellow is labelled with the Yellow string, matching the Yellow color chosen
                // in ToColor.
                case ExcelColor.DarkYellow:
                    return Strings.Yellow;

                case ExcelColor.Gray25:
                    return Strings.LightGray;

                case ExcelColor.Gray50:
                    return Strings.DarkGray;

                case ExcelColor.DarkGreen:
                    return Strings.DarkGreen;

                case ExcelColor.LightBlue:
                    return Strings.LightBlue;

                case ExcelColor.Pink:
                    return Strings.Pink;

                case ExcelColor.Red:
                    return Strings.Red;

                case ExcelColor.Teal:
                    return Strings.Teal;

                case ExcelColor.Turquoise:
                    return Strings.Turquoise;

                case ExcelColor.Violet:
                    return Strings.Violet;

                case ExcelColor.White:
                    return Strings.White;

                case ExcelColor.LightYellow:
                    return Strings.LightYellow;

                case ExcelColor.VeryLightBlue:
                    return Strings.VeryLightBlue;

                case ExcelColor.OliveGreen:
                    return Strings.OliveGreen;

                // Unlisted values, NoFill included, get the NoFill text, so an unknown color never
                // raises an error here.
                default:
                    return Strings.NoFill;
            }
        }
    }
}
