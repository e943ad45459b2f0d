using System;
using System.Drawing;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Grid;

namespace Briterel.Crossfire.WordDesigner
{
    static class GridControlExtensions
    {
        /// <summary>
        /// Adjusts the width of columns in a grid so that they "fill up" the grid.
        /// </summary>
        /// <param name="grid">The grid to adjust the columns for.</param>
        /// <param name="colIdsAdjust">
        ///     The column indexes that should stretched to fill up the full width of the grid.
        ///     All other columns will keep their same size.
        /// </param>
        public static void FitColumnsToGrid(this GridControl grid, params int[] colIdsAdjust)
        {
            // No extra width is added, so the columns fill exactly grid.Width.
            grid.FitColumnsToGrid(colIdsAdjust, 0);
        }

        /// <summary>
        /// Adjusts the width of columns in a grid so that they "fill up" the grid.
        /// </summary>
        /// <param name="grid">The grid to adjust the columns for.</param>
        /// <param name="colIdsAdjust">
        ///     The column indexes that should stretched to fill up the full width of the grid.
        ///     All other columns will keep their same size.
        /// </param>
        /// <param name="gridWidthFudgeFactor">
        ///     The assumed width of the grid is increased by this value, so the columns will be resized to fill a width
        ///     equal to <c>Grid.Width + gridWidthFudgeFactor</c>.
        /// </param>
        private static void FitColumnsToGrid(this GridControl grid, int[] colIdsAdjust, int gridWidthFudgeFactor)
        {
            // Uses the control's current width and whether its vertical scroll bar is showing, so
            // call it once the grid has its final size.
            FitColumnsToGrid(grid.Model, colIdsAdjust, grid.Width, grid.VScroll, gridWidthFudgeFactor);
        }
        
        private static void SetColumnWidth(
            this GridControl grid,
            Graphics graphics,
            string text,
            int columnIndex,
            FontStyle fontStyle)
        {
            if (grid == null)
            {
                throw new ArgumentNullException(nameof(grid));
            }

            if (graphics == null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }

            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(text));
            }

            Font useFont = null;

            try
            {
                // A new Font is made only for a different style. The grid's own font is never
                // disposed here.
                if (grid.Font.Style != fontStyle)
                {
                    // Only need to create a font if style is different
                    useFont = new Font(grid.Font, fontStyle);
                }

                // use the styled font if we have one otherwise just use the grid font
                var font = useFont ?? grid.Font;

                var size = graphics.MeasureString(text, font);

                // Measured width rounded up plus 20% padding, truncated to int. For example, 83.4
                // px becomes 84, and 84 × 1.2 = 100.8 is stored as 100.
                grid.ColWidths[columnIndex] = (int)(Math.Ceiling(size.Width) * 1.2);
            }
            finally
            {
                // Disposes only a font created above.
                useFont?.Dispose();
            }
        }
        
        /// <summary>
        /// Resizes a column in a grid to fit a specific string of text.
        /// </summary>
        /// <param name="grid">The grid to adjust the column for.</param>
        /// <param name="graphics">The <see cref="Graphics"/> object used to measure the size of the string.</param>
        /// <param name="text">The string to fit the column's content with.</param>
        /// <param name="columnIndex">The index of the column that should be resized.</param>
        public static void SetColumnWidth(this GridControl grid, Graphics graphics, string text, int columnIndex)
        {
            // Regular style measures with the grid's own font whenever that font is already
            // regular.
            grid.SetColumnWidth(graphics, text, columnIndex, FontStyle.Regular);
        }

        /// <summary>
        /// Adjusts the width of columns in a <see cref="T:GridModel"/> so that they "fill up" the grid.
        /// </summary>
        /// <param name="gridModel">The <see cref="GridModel"/> to adjust the columns for.</param>
        /// <param name="colIdsAdjust">
        ///     The column indexes that should stretched to fill up the full width of the grid.
        ///     All other columns will keep their same size.
        /// </param>
        /// <param name="gridWidthFudgeFactor">
        ///     The assumed width of the grid is increased by this value, so the columns will be resized to fill a width
        ///     equal to <c>grid.Width + gridWidthFudgeFactor</c>.
        /// </param>
        private static void FitColumnsToGrid(
            GridModel gridModel,
            int[] colIdsAdjust,
            int gridWidth,
            bool vScroll,
            int gridWidthFudgeFactor)
        {
            // When ColCount is above zero, colIdsAdjust must be non-empty, or the integer division
            // below throws DivideByZeroException.
            if (gridModel.ColCount > 0)
            {
                // The total runs from column 0 through ColCount, so it includes column 0.
                var widthColumnTotal = gridModel.ColWidths.GetTotal(0, gridModel.ColCount);

                // This is negative when the columns already exceed the grid, and then the adjusted
                // columns shrink. For example, width 500, columns 420 and scroll bar 17 leave 63.
                var widthToDistribute = gridWidth + gridWidthFudgeFactor - widthColumnTotal
                                        - (vScroll ? SystemInformation.VerticalScrollBarWidth : 0);

                // Integer division drops the remainder. 63 over 2 columns gives 31 each, leaving 1
                // pixel unused.
                var widthToAdd = widthToDistribute / colIdsAdjust.Length;

                for (var i = 0; i < colIdsAdjust.Length; ++i)
                {
                    // An index listed twice receives the share twice.
                    gridModel.ColWidths[colIdsAdjust[i]] += widthToAdd;
                }
            }
        }
    }
}
