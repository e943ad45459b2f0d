/*
 * A column header cell that draws a check box to the left of, right of or below the header text,
 * widens the cell's padding so text and glyph do not overlap, and toggles the box on left clicks
 * inside it. Paint records where the glyph was drawn, in grid coordinates, and the mouse handlers
 * test clicks and hover against that rectangle, so hit testing works only after the cell has been
 * painted once. Toggling raises CheckedChanged with the new state.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;

    public class DataGridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        /// <summary>
        /// Raised after a click inside the glyph has flipped IsCheckBoxChecked; the args carry the
        /// new value.
        /// </summary>
        public event EventHandler<CheckBoxCheckedChangedEventArgs> CheckedChanged;

        public HorizontalAlignment CheckBoxAlignment { get; set; }

        public bool IsCheckBoxChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                // Invalidating makes the change visible; before the cell is attached to a grid
                // only the field changes.
                this.DataGridView?.InvalidateCell(this);
            }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                this.DataGridView?.InvalidateCell(this);
            }
        }

        /// <summary>
        /// Content bounds use the same enlarged padding as Paint so text layout excludes the glyph
        /// area; the caller's style object is modified in place.
        /// </summary>
        protected override Rectangle GetContentBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
        {
            if (cellStyle != null)
            {
                cellStyle.Padding = this.GetAdjustedPadding(cellStyle.Padding, graphics);
            }

            return base.GetContentBounds(graphics, cellStyle, rowIndex);
        }

        protected override Size GetPreferredSize(
            Graphics graphics,
            DataGridViewCellStyle cellStyle,
            int rowIndex,
            Size constraintSize)
        {
            Size baseResult = base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
            Size checkBoxGlyphSize = GetCheckBoxGlyphSize(graphics);

            // Centered glyphs sit under the text and add height; side glyphs add width, but only
            // when no width constraint is given. With a 13x13 glyph a centered header grows by 15
            // px.
            if (this.CheckBoxAlignment == HorizontalAlignment.Center)
            {
                baseResult.Height += checkBoxGlyphSize.Height + PaddingOffset;
            }
            else if (constraintSize.Width == 0)
            {
                baseResult.Width += checkBoxGlyphSize.Width + PaddingOffset;
            }

            return baseResult;
        }

        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            // e.X and e.Y are relative to the cell while checkBoxBounds is in grid coordinates, so
            // the cell origin from the last paint is added: origin (100,0) and a click at (5,8)
            // test point (105,8).
            if (this.Enabled && e != null && e.Button == MouseButtons.Left &&
                    this.checkBoxBounds.Contains(this.cellLocation.X + e.X, this.cellLocation.Y + e.Y))
            {
                this.IsCheckBoxChecked = !this.IsCheckBoxChecked;
                this.DataGridView.InvalidateCell(this);

                this.CheckedChanged?.Invoke(this, new CheckBoxCheckedChangedEventArgs(this.IsCheckBoxChecked));
            }

            base.OnMouseClick(e);
        }

        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            if (e != null)
            {
                bool checkBoxHot = this.checkBoxBounds.Contains(this.cellLocation.X + e.X, this.cellLocation.Y + e.Y);
                // Repaints only when the pointer crosses the glyph edge, not on every move, so the
                // hot look follows the mouse.
                if (checkBoxHot != this.isCheckBoxHot)
                {
                    this.isCheckBoxHot = checkBoxHot;
                    this.DataGridView.InvalidateCell(this);
                }
            }

            base.OnMouseMove(e);
        }

        protected override void Paint(
            Graphics graphics,
            Rectangle clipBounds,
            Rectangle cellBounds,
            int rowIndex,
            DataGridViewElementStates dataGridViewElementState,
            object value,
            object formattedValue,
            string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // Without a style there is no padding to adjust, so the header draws without the check
            // box and the hit rectangle keeps its previous value.
            if (cellStyle == null)
            {
                base.Paint(
                    graphics,
                    clipBounds,
                    cellBounds,
                    rowIndex,
                    dataGridViewElementState,
                    value,
                    formattedValue,
                    errorText,
                    cellStyle,
                    advancedBorderStyle,
                    paintParts);
                return;
            }

            this.cellLocation = cellBounds.Location;
            Size checkBoxGlyphSize = GetCheckBoxGlyphSize(graphics);

            // Padding must be widened before the base paint so the header text is laid out clear
            // of the glyph.
            cellStyle.Padding = this.GetAdjustedPadding(cellStyle.Padding, graphics);

            base.Paint(
                graphics,
                clipBounds,
                cellBounds,
                rowIndex,
                dataGridViewElementState,
                value,
                formattedValue,
                errorText,
                cellStyle,
                advancedBorderStyle,
                paintParts);

            Point checkBoxLocation;
            // Side alignments centre the glyph vertically; Center puts it at the bottom. For
            // cellBounds (0,0,100,24) and a 13x13 glyph, Left gives (3,5), Right gives (84,5) and
            // Center gives (43,8).
            switch (this.CheckBoxAlignment)
            {
                case HorizontalAlignment.Right:
                    checkBoxLocation = new Point(
                        cellBounds.Right - checkBoxGlyphSize.Width - PaddingOffset - 1,
                        cellBounds.Location.Y + ((cellBounds.Height - checkBoxGlyphSize.Height) / 2));
                    break;
                case HorizontalAlignment.Center:
                    checkBoxLocation = new Point(
                        cellBounds.Left + ((cellBounds.Width / 2) - (checkBoxGlyphSize.Width / 2)) - PaddingOffset + 1,
                        cellBounds.Bottom - checkBoxGlyphSize.Height - PaddingOffset - 1);
                    break;
                case HorizontalAlignment.Left:
                    checkBoxLocation = new Point(
                        cellBounds.Left + PaddingOffset + 1,
                        cellBounds.Location.Y + ((cellBounds.Height - checkBoxGlyphSize.Height) / 2));
                    break;
                default:
                    checkBoxLocation = Point.Empty;
                    break;
            }

            CheckBoxRenderer.DrawCheckBox(graphics, checkBoxLocation, this.GetCheckBoxState());

            // Stored for the mouse handlers, in the same coordinates as cellBounds.
            this.checkBoxBounds = new Rectangle(checkBoxLocation, checkBoxGlyphSize);
        }

        public override object Clone()
        {
            // Alignment and checked state are set on the copy here, on top of whatever the base
            // clone carries over.
            DataGridViewCheckBoxHeaderCell cell = base.Clone() as DataGridViewCheckBoxHeaderCell;
            if (cell != null)
            {
                cell.CheckBoxAlignment = this.CheckBoxAlignment;
                cell.IsCheckBoxChecked = this.IsCheckBoxChecked;
            }

            return cell;
        }

        /// <summary>
        /// Adds glyph width plus PaddingOffset on the side that holds the glyph, or glyph height
        /// plus PaddingOffset at the bottom for Center, keeping the top padding; a 13 px glyph on
        /// the left turns a Left padding of 2 into 17.
        /// </summary>
        private Padding GetAdjustedPadding(Padding cellPadding, Graphics graphics)
        {
            int left = 0, right = 0, bottom = 0;
            var checkBoxGlyphSize = GetCheckBoxGlyphSize(graphics);
            var glyphWidth = checkBoxGlyphSize.Width + PaddingOffset;
            var glyphHeight = checkBoxGlyphSize.Height + PaddingOffset;

            switch (this.CheckBoxAlignment)
            {
                case HorizontalAlignment.Left:
                    left = glyphWidth;
                    break;
                case HorizontalAlignment.Right:
                    right = glyphWidth;
                    break;
                case HorizontalAlignment.Center:
                    bottom = glyphHeight;
                    break;
            }

            return new Padding(
                cellPadding.Left + left,
                cellPadding.Top,
                cellPadding.Right + right,
                cellPadding.Bottom + bottom);
        }

        /// <summary>
        /// Layout, painting and hit testing all size the glyph from the unchecked normal state.
        /// </summary>
        private static Size GetCheckBoxGlyphSize(Graphics graphics)
        {
            return CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);
        }

        /// <summary>
        /// Disabled takes precedence over hover, so a disabled box never shows the hot look.
        /// </summary>
        private CheckBoxState GetCheckBoxState()
        {
            if (!this.Enabled)
            {
                return this.IsCheckBoxChecked ? CheckBoxState.CheckedDisabled : CheckBoxState.UncheckedDisabled;
            }

            if (this.IsCheckBoxChecked)
            {
                return this.isCheckBoxHot ? CheckBoxState.CheckedHot : CheckBoxState.CheckedNormal;
            }

            return this.isCheckBoxHot ? CheckBoxState.UncheckedHot : CheckBoxState.UncheckedNormal;
        }

        /// <summary>
        /// Gap in pixels added to the glyph size, both for padding and for placing the glyph.
        /// </summary>
        private const int PaddingOffset = 2;

        /// <summary>
        /// Last drawn glyph rectangle in grid coordinates; it is empty until the first paint, so
        /// earlier clicks miss.
        /// </summary>
        private Rectangle checkBoxBounds;
        /// <summary>
        /// Grid-coordinate origin of the cell at the last paint, used to convert mouse positions.
        /// </summary>
        private Point cellLocation;
        private bool isChecked;
        private bool isCheckBoxHot;
        private bool enabled = true;
    }
}
