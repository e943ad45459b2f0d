/*
 * Shows paragraph number items in a two-column grid of value and associated text, and lets the
 * user tag one row by dropping a link item from the shared drag-drop manager onto it.
 * LoadNumberValues fills rows starting at 1 and records each row's item in a row-to-item map,
 * which the selection and drop handlers read back. The drag handlers share state through fields:
 * DragEnter classifies the payload through GetDragDropMetaData and sets the markup flag, DragOver
 * works out which rows to highlight, Paint shades them, and DragDrop applies a matching link item
 * to a single highlighted row and then clears that state. The grid stays read-only except for the
 * short spans where code writes cells.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms.Grid;

using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace Briterel.Crossfire.WordDesigner
{
    public partial class DetailTaggingParagraphs : UserControl
    {
        /// <summary>
        /// Row 0 and column 0 are the header row and header column; IsHeaderCell and GetDropRange
        /// compare hovered cells against these two values.
        /// </summary>
        protected int headerRowIndex = 0;
        protected int headerColIndex = 0;
        /// <summary>
        /// The value column holds the item's Value and the associated-text column its ValueContext;
        /// ApplyCrossfireLinkTreeItem writes literal columns 1 and 2, so changing these constants
        /// means changing it too.
        /// </summary>
        private const int valueColumnIndex = 1;
        private const int associatedTextColumn = 2;
        public ClientParagraphNumbersBase MyParagraphNumbers { get; set; }
        
        public INoteTagger ParentNoteblock { get; set; }

        public string ParentSectionId { get; set; }
        public GridRangeInfo SelectedRangeInfo
        {
            get
            {
                return selectedRangeInfo;
            }
        }  

        /// <summary>
        /// Set to true by GetDragDropMetaData only when it recognises the payload; DragOver and
        /// DragDrop do their drop work only while it is true.
        /// </summary>
        bool isDraggingMarkup = false;
        /// <summary>
        /// Payload cached at DragEnter: a NuggetFolioCache array, a LinkItemInfo, or null.
        /// </summary>
        object dragDropData;
        /// <summary>
        /// Maps a grid row index (starting at 1) to the item shown on that row;
        /// DisplayNumericItemOnRow replaces an existing entry for the same row rather than adding a
        /// duplicate.
        /// </summary>
        private Dictionary<int, ParagraphNumberItemBase> mappedItemPointer = new Dictionary<int, ParagraphNumberItemBase>();
        /// <summary>
        /// Ranges shaded by myGrid_Paint during a drag; DragDrop applies a link only when this list
        /// holds exactly one range.
        /// </summary>
        private List<GridRangeInfo> highlightedRangeInfos = new List<GridRangeInfo>();

        protected int firstQueryColIndex = 7;
        protected int queryColCount = 3;

        public DetailTaggingParagraphs()
        {
            InitializeComponent();
            // Cells are read-only, so every write below switches ReadOnly off and then restores
            // it; the activate behaviour of None replaces the DblClickOnCell value set by
            // InitializeComponent, so cells do not open for editing.
            myGrid.ReadOnly = true;
            myGrid.ActivateCurrentCellBehavior = GridCellActivateAction.None;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Re-fits the columns to the control's new width, passing the associated-text column.
            myGrid.FitColumnsToGrid(associatedTextColumn);
        }

        private void DetailTaggingParagraphs_Load(object sender, EventArgs e)
        {
            // Skips the sizing work when the control is sited in a designer.
            if (this.Site != null && this.Site.DesignMode)
                return;

            myGrid.RowHeights.ResizeToFit(GridRangeInfo.Rows(1, myGrid.RowCount));
            
            using (var g = this.CreateGraphics())
            {
                // Sizes the value column to fit its own header text.
                myGrid.SetColumnWidth(g, myGrid[headerRowIndex, valueColumnIndex].Text, valueColumnIndex);
            }

            myGrid.FitColumnsToGrid(associatedTextColumn);
        }

        public event EventHandler OkClicked;
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (OkClicked != null)
            {
                OkClicked(this, new EventArgs());
            }
        }
        
        private void myGrid_DragDrop(object sender, DragEventArgs e)
        {
            if (isDraggingMarkup == true)
            {
                // The shared manager's drag is stopped before the payload check, so the drag ends
                // even when there is nothing to apply.
                ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.StopDragDrop();

                if (dragDropData == null)
                    return;


                LinkItemInfo linkItem = dragDropData as LinkItemInfo;
                // The link is applied only if it belongs to this control's document container and
                // DragOver left exactly one highlighted range; each drop-range helper returns at
                // most one range.
                if ((linkItem != null)
                     && (linkItem.Id == DocumentContainerId)
                    && (highlightedRangeInfos != null)
                    && (highlightedRangeInfos.Count == 1))
                {
                    ApplyCrossfireLinkTreeItem(linkItem.CrossfireLinkTreeItem, highlightedRangeInfos[0]);
                }

                // Clearing the list before Refresh removes the shading.
                highlightedRangeInfos.Clear();
                
                isDraggingMarkup = false;
                myGrid.Focus();
                myGrid.Refresh();
            }
        }

        /// <summary>
        /// Uses the current selection, which must be a whole-row range; a single-cell range such as
        /// the one set by myGrid_CurrentCellActivated is ignored.
        /// </summary>
        public void ApplyCrossfireLinkTreeItem(CrossfireLinkTreeItem dragDropData)
        {
            if(selectedRangeInfo != null && selectedRangeInfo.IsRows)
            {
                ApplyCrossfireLinkTreeItem(dragDropData, selectedRangeInfo);
            }
        }

        /// <summary>
        /// Looks up the item mapped to the range's top row, selects its value, then asks the shared
        /// manager to apply the link; only on a true result is the item reset and its new Value and
        /// ValueContext copied into the row, which is then reselected. Unmapped rows do nothing,
        /// and exceptions raised after the manager call are swallowed.
        /// </summary>
        private void ApplyCrossfireLinkTreeItem(CrossfireLinkTreeItem dragDropData, GridRangeInfo gri)
        {
            if ((dragDropData == null) || (gri == null))
                return;

            ParagraphNumberItemBase numericItem = GetMappedParagraphNumberItem(gri.Top);

            if (numericItem != null)
            {
                numericItem.SelectValue();

                if (ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.ApplyCrossfireLinkToSelectedRange(DocumentContainerId, dragDropData, CrossfireLinkingDragDropPath.TaggingParagraph, true))
                {
                    try
                    {
                        // ResetValue runs before the cells are written, so the row shows the
                        // item's value as it stands after the link was applied.
                        numericItem.ResetValue();

                        bool orgMode = myGrid.ReadOnly;
                        try
                        {
                            myGrid.ReadOnly = false;
                            myGrid.BeginUpdate();

                            myGrid[gri.Top, 1].Text = numericItem.Value;
                            myGrid[gri.Top, 2].Text = numericItem.ValueContext;
                            myGrid.Selections.Clear();
                            myGrid.Selections.Add(gri);
                            // Set directly so CurrentRow and the public overload see the row just
                            // tagged.
                            selectedRangeInfo = gri;
                            myGrid.EndUpdate();
                        }
                        finally
                        {
                            myGrid.ReadOnly = orgMode;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void myGrid_DragEnter(object sender, DragEventArgs e)
        {
            // Resets the flag and starts from no effect; Copy is offered only when
            // GetDragDropMetaData recognises the payload.
            if (e.AllowedEffect != DragDropEffects.None)
            {
                isDraggingMarkup = false;
                e.Effect = DragDropEffects.None;
                dragDropData = GetDragDropMetaData(e.Data);
                if (dragDropData != null)
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Clears the highlight and the flag; dragDropData is left as it is and is overwritten at
        /// the next DragEnter.
        /// </summary>
        private void myGrid_DragLeave(object sender, EventArgs e)
        {
            highlightedRangeInfos.Clear();
            isDraggingMarkup = false;
            myGrid.Refresh();
        }

        private void myGrid_DragOver(object sender, DragEventArgs e)
        {
            // Copy is the starting effect; the checks below narrow it to None.
            e.Effect = DragDropEffects.Copy;

            bool isActiveReportEmpty = false;

            if (isDraggingMarkup == true)
            {
                int elementCount = 0;
                bool uniformMarkupTypes = true;

                if (dragDropData is NuggetFolioCache[])
                {
                    NuggetFolioCache[] cacheData = dragDropData as NuggetFolioCache[];
                    elementCount = cacheData.Length;
                }

                // locate the containing parent cell
                int rowIdx;
                int colIdx;
                Point gridPoint = myGrid.PointToClient(new Point(e.X, e.Y));
                // PointToRowCol yields -1 for a point outside any cell, which the next check
                // rejects.
                myGrid.PointToRowCol(new Point(gridPoint.X, gridPoint.Y), out rowIdx, out colIdx);
                var dropRange = new List<GridRangeInfo>();

                if (rowIdx == -1 || colIdx == -1)
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }

                var hoverRangeInfo = GridRangeInfo.Cell(rowIdx, colIdx);

                // is the range over which the mouse is hovering a full valid (selected) row?
                if (selectedRangeInfo != null && selectedRangeInfo.Contains(hoverRangeInfo))
                {
                    dropRange = GetDropRangeFromSelectedRange(hoverRangeInfo, uniformMarkupTypes, elementCount);
                }
                else
                {
                    dropRange = GetDropRange(hoverRangeInfo, uniformMarkupTypes, elementCount);
                }

                // An empty range or a range that is not whole rows refuses the drop.
                if (dropRange.Count == 0)
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }

                if (isActiveReportEmpty)
                {
                    if (!dropRange[0].IsRows)
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                }
                else
                {
                    if (!dropRange[0].IsRows)
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                }

                // determine if drop range has changed
                if (highlightedRangeInfos.Count == dropRange.Count)
                {
                    for (int i = 0; i < dropRange.Count; i++)
                    {
                        if ((dropRange[i].Top != highlightedRangeInfos[i].Top) ||
                            (dropRange[i].Left != highlightedRangeInfos[i].Left))
                        {
                            highlightedRangeInfos = dropRange;
                            myGrid.Refresh();
                        }
                    }
                }
                else
                {
                    highlightedRangeInfos = dropRange;
                    myGrid.Refresh();
                }
            }
            else // must be a Markup List Drag over
            {
                // Reached for payloads GetDragDropMetaData did not recognise: grid data and header
                // cells are refused, and any other body cell keeps the Copy effect, though
                // DragDrop does nothing while the flag is false.
                if (e.Data.GetDataPresent(typeof(GridData)))
                {
                    e.Effect = DragDropEffects.None;
                    myGrid.Refresh();
                    return;
                }
                // locate the containing parent cell		
                int rowIdx;
                int colIdx;
                Point gridPoint = myGrid.PointToClient(new Point(e.X, e.Y));
                myGrid.PointToRowCol(new Point(gridPoint.X, gridPoint.Y), out rowIdx, out colIdx);

                if (rowIdx == -1 || colIdx == -1 || IsHeaderCell(rowIdx, colIdx))
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }
        }
        
        private void myGrid_Paint(object sender, PaintEventArgs e)
        {
            if (highlightedRangeInfos.Count > 0)
            {
                using (var pen = new Pen(Color.SteelBlue, 2.0f))
                {
                    // Alpha 128 makes the LightSteelBlue fill half transparent, so cell text stays
                    // visible under the highlight.
                    SolidBrush highlightBrush = new SolidBrush(Color.FromArgb(128, Color.LightSteelBlue.R, Color.LightSteelBlue.G, Color.LightSteelBlue.B));

                    try
                    {
                        foreach (var dropRange in highlightedRangeInfos)
                        {
                            Rectangle rect = myGrid.RangeInfoToRectangle(dropRange);
                            e.Graphics.FillRectangle(highlightBrush, rect);
                        }
                    }
                    finally
                    {
                        highlightBrush.Dispose();
                    }
                }
            }
        }

        private void myGrid_CurrentCellActivated(object sender, EventArgs e)
        {
            // Header cells (row 0 or column 0) are ignored; the stored range is a single cell, not
            // a row range.
            if (myGrid.CurrentCell.RowIndex > 0 && myGrid.CurrentCell.ColIndex > 0)
                selectedRangeInfo = GridRangeInfo.Cell(myGrid.CurrentCell.RowIndex, myGrid.CurrentCell.ColIndex);
        }

        /// <summary>
        /// Returns null for any unmapped row, including header row 0 and the -1 that CurrentRow
        /// gives with no selection.
        /// </summary>
        public ParagraphNumberItemBase GetMappedParagraphNumberItem(int rowindex)
        {
            ParagraphNumberItemBase numericItem = null;

            if (mappedItemPointer.ContainsKey(rowindex))
            {
                numericItem = mappedItemPointer[rowindex];
            }

            return numericItem;
        }

        public System.Windows.Forms.SelectionMode SelectionMode
        {
            get { return myGrid.Model.Options.ListBoxSelectionMode; }
            set { myGrid.Model.Options.ListBoxSelectionMode = value; }
        }

        /// <summary>
        /// Top row of the current selection, or -1 when nothing is selected.
        /// </summary>
        public int CurrentRow
        {
            get
            {
                if (SelectedRangeInfo != null)
                    return SelectedRangeInfo.Top;
                else
                    return -1;
            }
        }

      /// <summary>
      /// Compared with LinkItemInfo.Id so that only link items for this container are accepted and
      /// applied.
      /// </summary>
      public DocumentContainerIdentity DocumentContainerId { get; internal set; }

        private void myGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // Cleared first, so a selection change to no range leaves nothing selected.
            selectedRangeInfo = null;

            if (e.Range.RangeType != GridRangeInfoType.None)
            {
                GridRangeInfoList rangeInfoList;

                if (myGrid.Selections.GetSelectedRanges(out rangeInfoList, true))
                {
                    // Only the first selected range is kept; its top row then picks the item whose
                    // value is selected.
                    selectedRangeInfo = rangeInfoList[0];
                }

                ParagraphNumberItemBase paragraph = GetMappedParagraphNumberItem(CurrentRow);
                if (paragraph != null)
                {
                    paragraph.SelectValue();
                }
            }
        }

        /// <summary>
        /// Item i goes on row i + 1, so for three items RowCount becomes 3 and rows 1 to 3 are
        /// filled and mapped.
        /// </summary>
        public void LoadNumberValues(ClientParagraphNumbersBase paragraphNums)
        {
            MyParagraphNumbers = paragraphNums;
            myGrid.RowCount = MyParagraphNumbers.ListNumericItems.Count;

            for (int i = 0; i < MyParagraphNumbers.ListNumericItems.Count; i++)
            {
                ParagraphNumberItemBase numericItem = MyParagraphNumbers.ListNumericItems[i];
                DisplayNumericItemOnRow(numericItem, i + 1);
            }
        }

        /// <summary>
        /// Acts only when the data object carries text equal to a single space while the shared
        /// manager is dragging; the real payload is read from the manager's Data. An array of
        /// caches is returned as is, a single cache is wrapped in an array, a tree-node array gives
        /// the cache built by the first node tag that is a cache factory, and a link item is
        /// returned only when its Id matches DocumentContainerId. Every recognised case sets
        /// isDraggingMarkup; anything else returns null.
        /// </summary>
        public object GetDragDropMetaData(IDataObject dataObj)
        {
            NuggetFolioCache[] cacheData = null;

            if (dataObj.GetDataPresent(DataFormats.StringFormat))
            {
                String s = dataObj.GetData(DataFormats.StringFormat).ToString();
                
                if (s == " " && ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.IsDragging)
                {
                    if (ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.Data is NuggetFolioCache[])
                    {
                        isDraggingMarkup = true;
                        cacheData = ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.Data as NuggetFolioCache[];
                    }
                    else if (ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.Data is NuggetFolioCache)
                    {
                        isDraggingMarkup = true;
                        var nuggetFolioCache = ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.Data as NuggetFolioCache;
                        cacheData = new NuggetFolioCache[] { nuggetFolioCache };
                    }
                    else if (ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.Data is Syncfusion.Windows.Forms.Tools.TreeNodeAdv[])
                    {
                        Syncfusion.Windows.Forms.Tools.TreeNodeAdv[] nodeAdvArr = ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.Data as Syncfusion.Windows.Forms.Tools.TreeNodeAdv[];
                        NuggetFolioCache extracted = null;

                        foreach (var nodeAdv in nodeAdvArr)
                        {
                            if (nodeAdv.Tag != null)
                            {
                                if (nodeAdv.Tag is Jalvono.MAX.Common.Data.Interfaces.INuggetFolioCacheFactory)
                                {
                                    var cacheFactory = nodeAdv.Tag as Jalvono.MAX.Common.Data.Interfaces.INuggetFolioCacheFactory;
                                    // Only the first factory found is used; the loop stops there.
                                    extracted = cacheFactory.GetNuggetFolioCache(KeyTypeKey.Empty.CategoryKey, null, LocationHelper.GetLocation(null, Guid.Empty, CellAddress.Empty));
                                    break;
                                }
                            }
                        }

                        if (extracted != null)
                        {
                            isDraggingMarkup = true;
                            cacheData = new NuggetFolioCache[] {extracted};
                        }
                    }
                    else
                    {
                        var linkItem = ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.MyDragDrop.Data as LinkItemInfo;
                        if (linkItem != null && linkItem.Id == DocumentContainerId)
                        {
                            isDraggingMarkup = true;
                            return linkItem;
                        }
                    }
                }
            }

            return cacheData;
        }

        /// <summary>
        /// Replaces any mapping for the row, writes the item's Value and ValueContext into the two
        /// columns, and in the finally block ends the update, re-fits that row's height and
        /// restores the earlier ReadOnly mode.
        /// </summary>
        public void DisplayNumericItemOnRow(ParagraphNumberItemBase numericItem, int rowIdx)
        {
            bool orgMode = myGrid.ReadOnly;
            try
            {
                myGrid.ReadOnly = false;
                myGrid.BeginUpdate();

                if (mappedItemPointer.ContainsKey(rowIdx))
                {
                    mappedItemPointer.Remove(rowIdx);
                }

                mappedItemPointer.Add(rowIdx, numericItem);

                myGrid[rowIdx, valueColumnIndex].Text = numericItem.Value;
                myGrid[rowIdx, associatedTextColumn].Text = numericItem.ValueContext;
            }
            finally
            {
                myGrid.Invalidate();
                myGrid.EndUpdate();
                myGrid.RowHeights.ResizeToFit(GridRangeInfo.Row(rowIdx));
                myGrid.ReadOnly = orgMode;
            }
        }

        /// <summary>
        /// Returns the whole selected row block as one range, e.g. a selection of rows 2 to 4 gives
        /// Rows(2, 4); a selection that is not whole rows gives an empty list.
        /// </summary>
        protected List<GridRangeInfo> GetDropRangeFromSelectedRange(GridRangeInfo hoverCell, bool uniformMarkupTypes, int elemCount)
        {
            List<GridRangeInfo> dropRange = new List<GridRangeInfo>();

            if (selectedRangeInfo.IsRows)
                dropRange.Add(GridRangeInfo.Rows(selectedRangeInfo.Top, selectedRangeInfo.Bottom));

            return dropRange;
        }

        /// <summary>
        /// Traced cases: hovering (3, 0) gives Row(3); (3, 2) is a body cell and gives nothing; (0,
        /// 0) and (0, 1) are in the header row and give nothing.
        /// </summary>
        protected List<GridRangeInfo> GetDropRange(GridRangeInfo hoverCell, bool uniformMarkupTypes, int elemCount)
        {
            var dropRange = new List<GridRangeInfo>();

            int rowIdx = hoverCell.Top;
            int colIdx = hoverCell.Left;

            // Only a row header cell yields a drop range
            if (rowIdx != headerRowIndex && colIdx != headerColIndex)
            {
                dropRange.Clear();
            }
            else if (rowIdx != headerRowIndex)
            {
                dropRange.Add(GridRangeInfo.Row(rowIdx));
            }
            else
            {
                dropRange.Clear();
            }
            return dropRange;
        }
  
        /// <summary>
        /// True for any cell in header row 0 or header column 0.
        /// </summary>
        protected bool IsHeaderCell(int rowIdx, int colIdx)
        {
            bool result = (colIdx == headerColIndex ||
                            rowIdx == headerRowIndex);

            return result;
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Disposes the designer's component container before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: a two-column grid whose row 0 holds the "Value" and "Associated Text"
        /// headers, with its styles and widths and its selection, drag and paint handlers wired,
        /// and the OK button placed below the grid in the table layout.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetailTaggingParagraphs));
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle1 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle2 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle3 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle4 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridCellInfo gridCellInfo1 = new Syncfusion.Windows.Forms.Grid.GridCellInfo();
            Syncfusion.Windows.Forms.Grid.GridCellInfo gridCellInfo2 = new Syncfusion.Windows.Forms.Grid.GridCellInfo();
            Syncfusion.Windows.Forms.Grid.GridCellInfo gridCellInfo3 = new Syncfusion.Windows.Forms.Grid.GridCellInfo();
            this.btnOk = new System.Windows.Forms.Button();
            this.myGrid = new Syncfusion.Windows.Forms.Grid.GridControl();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.myGrid)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // myGrid
            // 
            this.myGrid.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.myGrid.AllowDrop = true;
            gridBaseStyle1.Name = "Header";
            gridBaseStyle1.StyleInfo.Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gridBaseStyle1.StyleInfo.Borders.Left = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gridBaseStyle1.StyleInfo.Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gridBaseStyle1.StyleInfo.Borders.Top = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gridBaseStyle1.StyleInfo.CellType = "Header";
            gridBaseStyle1.StyleInfo.Font.Bold = true;
            gridBaseStyle1.StyleInfo.VerticalAlignment = Syncfusion.Windows.Forms.Grid.GridVerticalAlignment.Middle;
            gridBaseStyle2.Name = "Standard";
            gridBaseStyle2.StyleInfo.Font.Facename = "Tahoma";
            gridBaseStyle3.Name = "Column Header";
            gridBaseStyle3.StyleInfo.BaseStyle = "Header";
            gridBaseStyle3.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
            gridBaseStyle4.Name = "Row Header";
            gridBaseStyle4.StyleInfo.BaseStyle = "Header";
            gridBaseStyle4.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
            this.myGrid.BaseStylesMap.AddRange(new Syncfusion.Windows.Forms.Grid.GridBaseStyle[] {
            gridBaseStyle1,
            gridBaseStyle2,
            gridBaseStyle3,
            gridBaseStyle4});
            this.myGrid.ColCount = 2;
            this.myGrid.ColWidthEntries.AddRange(new Syncfusion.Windows.Forms.Grid.GridColWidth[] {
            new Syncfusion.Windows.Forms.Grid.GridColWidth(0, 35),
            new Syncfusion.Windows.Forms.Grid.GridColWidth(1, 68),
            new Syncfusion.Windows.Forms.Grid.GridColWidth(2, 350)});
            this.myGrid.DefaultRowHeight = 35;
            resources.ApplyResources(this.myGrid, "myGrid");
            this.myGrid.DragSelectedCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.None;
            this.myGrid.ExcelLikeCurrentCell = true;
            this.myGrid.ExcelLikeSelectionFrame = true;
            this.myGrid.ForeColor = System.Drawing.SystemColors.ControlText;
            gridCellInfo1.Col = 1;
            gridCellInfo1.Row = -1;
            gridCellInfo1.StyleInfo.Text = "";
            gridCellInfo2.Col = 1;
            gridCellInfo2.Row = 0;
            gridCellInfo2.StyleInfo.Text = "Value";
            gridCellInfo3.Col = 2;
            gridCellInfo3.Row = 0;
            gridCellInfo3.StyleInfo.Text = "Associated Text";
            this.myGrid.GridCells.AddRange(new Syncfusion.Windows.Forms.Grid.GridCellInfo[] {
            gridCellInfo1,
            gridCellInfo2,
            gridCellInfo3});
            this.myGrid.Name = "myGrid";
            this.myGrid.NumberedColHeaders = false;
            this.myGrid.RowHeightEntries.AddRange(new Syncfusion.Windows.Forms.Grid.GridRowHeight[] {
            new Syncfusion.Windows.Forms.Grid.GridRowHeight(0, 21)});
            this.myGrid.SerializeCellsBehavior = Syncfusion.Windows.Forms.Grid.GridSerializeCellsBehavior.SerializeIntoCode;
            this.myGrid.SmartSizeBox = false;
            this.myGrid.UseRightToLeftCompatibleTextBox = true;
            this.myGrid.SelectionChanged += new Syncfusion.Windows.Forms.Grid.GridSelectionChangedEventHandler(this.myGrid_SelectionChanged);
            this.myGrid.CurrentCellActivated += new System.EventHandler(this.myGrid_CurrentCellActivated);
            this.myGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.myGrid_DragDrop);
            this.myGrid.DragEnter += new System.Windows.Forms.DragEventHandler(this.myGrid_DragEnter);
            this.myGrid.DragOver += new System.Windows.Forms.DragEventHandler(this.myGrid_DragOver);
            this.myGrid.DragLeave += new System.EventHandler(this.myGrid_DragLeave);
            this.myGrid.Paint += new System.Windows.Forms.PaintEventHandler(this.myGrid_Paint);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.myGrid, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnOk, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // DetailTaggingParagraphs
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DetailTaggingParagraphs";
            this.Load += new System.EventHandler(this.DetailTaggingParagraphs_Load);
            ((System.ComponentModel.ISupportInitialize)(this.myGrid)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Button btnOk;

        protected GridControl myGrid;
        /// <summary>
        /// Shared by the selection handlers, DragOver and ApplyCrossfireLinkTreeItem; null when
        /// nothing is selected.
        /// </summary>
        protected GridRangeInfo selectedRangeInfo;

        private TableLayoutPanel tableLayoutPanel1;
        #endregion
    }
}
