/*
 * Shows a non-modal dialog that lists a document's links to Excel sources in a Telerik grid and
 * turns user actions into events for a separate controller. The controller fills the grid through
 * the LinkedFolioDisplayInfo setter and reads checked rows back through the Selected* properties.
 * Before raising an action event, the view writes the row's ids, location or new format into the
 * Current* properties and NewFormat for handlers to read. After raising
 * DetermineDocumentCheckedOut or DetermineSectionCheckedOut it reads DocumentCheckedOut and
 * SectionCheckedOut, so handlers must set those. These flags then decide which buttons, checkboxes
 * and format cells are enabled. Grid cells are addressed by position through eGridColumns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.Common;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.DesignerControls.Properties;
using ElvaVio.OfficeConnect.Windows;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using System.Globalization;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
	public class LinkManagerView : Form
	{
		#region Private Enums

		/// <summary>
		/// Each value is used as a cell index, so the order must match the order columns are added
		/// to radGridView1 in InitializeComponent; for example, SectionName is 5, the column the
		/// constructor hides.
		/// </summary>
		private enum eGridColumns
		{
			GridCheckbox,
			BlockId,
			SourceLocation,
			SourceFile,
			NamedRange,
			SectionName,
			Location,
			Formatting,
			DateLastUpdated,
			Status,
			LinkFolioId,
			SourceId
		}

		/// <summary>
		/// The names of these values become the items of the Formatting drop-down, so renaming one
		/// changes the text stored in the grid and passed on as NewFormat.
		/// </summary>
		private enum eFormattingOptions
		{
			Source,
			Destination
		}

		#endregion Private Enums

		#region Private Fields

		private LinkManagerModel _model;
		/// <summary>
		/// Non-null only while the hand cursor is shown over a link column; it holds the cursor to
		/// restore when the mouse leaves.
		/// </summary>
		private Cursor originalCursor;
		private const string cSourceFileToolTip = "Click to navigate to source Excel document";
		private const string cLocationToolTip = "Click to highlight the link in the Word document";
		/// <summary>
		/// Copy of the list last given to the LinkedFolioDisplayInfo setter; CellFormatting reads
		/// it by grid row index, so its order must match the order the rows were added.
		/// </summary>
		private List<LinkedFolioDisplayInfo> cachedLFDIs = new List<LinkedFolioDisplayInfo>();

		#endregion Private Fields

		#region Construction and Destruction

		public LinkManagerView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//...hide the section name column...we do not want this yet
			radGridView1.MasterTemplate.Columns[5].IsVisible = false;
		}

		#endregion Construction and Destruction

		#region Public Events

		public event EventHandler UpdateSelected;
		public event EventHandler ChangeSourceSelected;
		public event EventHandler BreakLinkSelected;
		public event EventHandler CloseSelected;
		public event EventHandler ChangeFormatSelected;
		public event EventHandler HighlightDestinationSelected;
		public event EventHandler OpenSourceSelected;
		public event EventHandler DetermineDocumentCheckedOut;
		public event EventHandler DetermineSectionCheckedOut;

		#endregion Public Events

		#region Public Properties

		/// <summary>
		/// The Current* properties are written just before an event is raised, so handlers read the
		/// values for the row that triggered it.
		/// </summary>
		public Guid CurrentLinkFolioId { get; set; }
		public Guid CurrentSourceId { get; set; }
		public Guid CurrentBlockId { get; set; }
		public string CurrentLocation { get; set; }
		/// <summary>
		/// Set by DetermineDocumentCheckedOut handlers; DetermineButtonStatus, CreateCell and the
		/// Formatting cell rule read it.
		/// </summary>
		public bool DocumentCheckedOut { get; set; }
		/// <summary>
		/// Set by DetermineSectionCheckedOut handlers for the block in CurrentBlockId;
		/// IsSectionCheckedOut reads it right after raising that event.
		/// </summary>
		public bool SectionCheckedOut { get; set; }
		public string NewFormat { get; set; }
		public string StatusMessage
		{
			get
			{
				return lblMessage.Text;
			}
			set
			{
				lblMessage.Text = value;
			}
		}
		public Color StatusMessageColor
		{
			get
			{
				return lblMessage.ForeColor;
			}
			set
			{
				lblMessage.ForeColor = value;
			}
		}
		/// <summary>
		/// Compared with CrossfireLinkingPath.Menu.ToString() to choose whether document or section
		/// checkout governs buttons and format cells.
		/// </summary>
		public string Path { get; set; }
		/// <summary>
		/// Collects the BlockId of every checked row, keeping each id once even when several rows
		/// share it.
		/// </summary>
		public List<string> SelectedBlockIds
		{
			get
			{
				var selectedBlocks = new List<string>();
				for (int i = 0; i < radGridView1.Rows.Count; i++)
				{
					if ((bool)radGridView1.Rows[i].Cells[0].Value)
					{
						var blockId = radGridView1.Rows[i].Cells[1].Value.ToString();
						if (!selectedBlocks.Contains(blockId))
						{
							selectedBlocks.Add(blockId);
						}
					}
				}
				return selectedBlocks;
			}
		}
		/// <summary>
		/// Same scan as SelectedBlockIds, but over the hidden SourceId column.
		/// </summary>
		public List<string> SelectedSourceIds
		{
			get
			{
				var selectedSources = new List<string>();
				for (int i = 0; i < radGridView1.Rows.Count; i++)
				{
					if ((bool)radGridView1.Rows[i].Cells[0].Value)
					{
						var sourceId = radGridView1.Rows[i].Cells[(int)eGridColumns.SourceId].Value.ToString();
						if (!selectedSources.Contains(sourceId))
						{
							selectedSources.Add(sourceId);
						}
					}
				}
				return selectedSources;
			}
		}
		/// <summary>
		/// Distinct link folio ids of checked rows; btnChangeSource_Click uses its count to allow
		/// only one source at a time.
		/// </summary>
		public List<string> SelectedLinkedFolioIds
		{
			get
			{
				var selectedLinkFolios = new List<string>();
				for (int i = 0; i < radGridView1.Rows.Count; i++)
				{
					if ((bool)radGridView1.Rows[i].Cells[0].Value)
					{
						var linkedFolioId = radGridView1.Rows[i].Cells[(int)eGridColumns.LinkFolioId].Value.ToString();
						if (!selectedLinkFolios.Contains(linkedFolioId))
						{
							selectedLinkFolios.Add(linkedFolioId);
						}
					}
				}
				return selectedLinkFolios;
			}
		}
		/// <summary>
		/// Reading rebuilds the objects from the grid cells, so it reflects what is shown,
		/// including a Formatting value changed in the drop-down.
		/// </summary>
		public IEnumerable<LinkedFolioDisplayInfo> LinkedFolioDisplayInfo
		{
			get
			{
				List<LinkedFolioDisplayInfo> list = new List<LinkedFolioDisplayInfo>();
				for (int i = 0; i < radGridView1.Rows.Count; i++)
				{
					LinkedFolioDisplayInfo lfd = new LinkedFolioDisplayInfo();
					lfd.BlockId = new Guid(radGridView1.Rows[i].Cells[(int)eGridColumns.BlockId].Value.ToString());
					lfd.ObjectRelativeLocation = radGridView1.Rows[i].Cells[(int)eGridColumns.SourceLocation].Value.ToString();
					lfd.ObjectName = radGridView1.Rows[i].Cells[(int)eGridColumns.SourceFile].Value.ToString();
					lfd.MyRangeName = radGridView1.Rows[i].Cells[(int)eGridColumns.NamedRange].Value.ToString();
					lfd.MySectionName = radGridView1.Rows[i].Cells[(int)eGridColumns.SectionName].Value.ToString();
					lfd.Location = radGridView1.Rows[i].Cells[(int)eGridColumns.Location].Value.ToString();
					lfd.FormattingOption = radGridView1.Rows[i].Cells[(int)eGridColumns.Formatting].Value.ToString();
					//...date Last update needs special conversion due to empty values
					if ((radGridView1.Rows[i].Cells[(int)eGridColumns.DateLastUpdated].Value != null) && (radGridView1.Rows[i].Cells[(int)eGridColumns.DateLastUpdated].Value.ToString() != String.Empty))
					{
						// The setter shows the date in local time, so it is converted back to UTC
						// here; an empty cell leaves DateLastUpdated at its default.
						lfd.DateLastUpdated = Convert.ToDateTime(radGridView1.Rows[i].Cells[(int)eGridColumns.DateLastUpdated].Value).ToUniversalTime();
					}
					if (radGridView1.Rows[i].Cells[(int)eGridColumns.Status].Value != null)
					{
						lfd.Message = radGridView1.Rows[i].Cells[(int)eGridColumns.Status].Value.ToString();
					}
					lfd.LinkFolioId = new Guid(radGridView1.Rows[i].Cells[(int)eGridColumns.LinkFolioId].Value.ToString());
					lfd.SourceId = new Guid(radGridView1.Rows[i].Cells[(int)eGridColumns.SourceId].Value.ToString());

					list.Add(lfd);
				}

				return list;
			}
			// Setting replaces all rows; the value is cast to List<LinkedFolioDisplayInfo> below,
			// so callers pass a List.
			set
			{
				//...fire off the events to determine if the layout and section are checked out
				DetermineDocumentCheckedOut?.Invoke(this, EventArgs.Empty);
				DetermineSectionCheckedOut?.Invoke(this, EventArgs.Empty);

				//...set the button status
				DetermineButtonStatus(0);

				//...clear out the grid
				radGridView1.Rows.Clear();

				for (int i = 0; i < value.Count(); i++)
				{
					//...populate the grid
					//...special conversios for empty date time inputs
					string dateLastUpdated;
					// DateTime.MinValue marks a missing date and is shown as an empty cell, which
					// the getter turns back into no date.
					if (value.ElementAt(i).DateLastUpdated != DateTime.MinValue)
					{
						dateLastUpdated = value.ElementAt(i).DateLastUpdated.ToLocalTime().ToShortDateString() + " " + value.ElementAt(i).DateLastUpdated.ToLocalTime().ToShortTimeString();
					}
					else
					{
						dateLastUpdated = string.Empty;
					}

					// Argument order follows eGridColumns; the leading false is the unchecked
					// selection box.
					radGridView1.Rows.Add(
						false,
						value.ElementAt(i).BlockId,
						value.ElementAt(i).ObjectRelativeLocation,
						value.ElementAt(i).ObjectName,
						value.ElementAt(i).MyRangeName,
						value.ElementAt(i).MySectionName,
						value.ElementAt(i).Location,
						value.ElementAt(i).FormattingOption,
						dateLastUpdated,
						value.ElementAt(i).Message,
						value.ElementAt(i).LinkFolioId,
						value.ElementAt(i).SourceId
					);
				}

				//...this is needed to set the grid sorted properly to the DateLastupdated column
				cachedLFDIs = (List<LinkedFolioDisplayInfo>)value;
				radGridView1.MasterTemplate.EnableSorting = true;

				//...setup the fields ddls
				LoadFieldDDL();

				//...set focus to the first row
				if (radGridView1.Rows.Count > 0)
				{
					//...validate the property
					GridTableElement tableElement = radGridView1.CurrentView as GridTableElement;
					// Making the first row current and scrolling to it keeps the grid at the top
					// after a reload.
					radGridView1.Rows[0].IsCurrent = true;

					//...scroll
					GridViewRowInfo rowInfoToScroll = radGridView1.CurrentRow;
					if (tableElement != null && rowInfoToScroll != null)
					{
						tableElement.ScrollToRow(rowInfoToScroll);
					}
				}
			}
		}
		public LinkManagerModel MyLinkManagerModel
		{
			get
			{
				return _model;
			}
			set
			{
				_model = value;
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Throws ArgumentException for an empty document name and ArgumentNullException for a
		/// missing parent; model is not checked.
		/// </summary>
		public void ShowView(LinkManagerModel model, string documentName, IWin32Window parentWindow)
		{
			//
			// Validate parameters
			//
			if (string.IsNullOrEmpty(documentName))
			{
				throw new ArgumentException(
					"Document name cannot be null or empty.",
					"documentName");
			}
			else if (parentWindow == null)
			{
				throw new ArgumentNullException(
					"parentWindow");
			}

			//
			// Update stuff with document info
			//
			_model = model;
			// Runs with no rows counted, so all action buttons start disabled.
			DetermineButtonStatus(0);

			// The resource string is a format whose placeholder receives the document name.
			this.Text = string.Format(CultureInfo.CurrentCulture, Resources.LinkManagerTitleFormat, documentName);
			// Use the current parent window for view as non-modal
			this.Show(parentWindow);
		}

		/// <summary>
		/// Close raises FormClosing, which raises CloseSelected, so handlers of that event also run
		/// during CloseView.
		/// </summary>
		public void CloseView(DialogResult dialogResult)
		{
			this.DialogResult = dialogResult;
			radGridView1.Dispose();
			radGridView1 = null;
			this.Close();
			LinkManagerGrid.Dispose();
			LinkManagerGrid = null;
		}

		#endregion Public Methods

		#region RadGridView Events

		/// <summary>
		/// Nothing happens unless a handler is attached; if checked rows leave other rows of the
		/// same link folio in checked-out sections unchecked, the user is asked whether to check
		/// them too, and the update is raised with either answer.
		/// </summary>
		private void btnUpdate_Click(object sender, EventArgs e)
		{
			if (UpdateSelected != null)
			{
				//...only fire the update event if all the records with the selected linkfolioids are checked
				if (SelectedAllForSameSource())
				{
					UpdateSelected?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					//...ask the user if they want to update all records with the same source/linkfolioId
					if (ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.UpdateAllFromSameSource"),
									  MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						//...check the ones with selected linkfolioId's that are checked out that are not checked
						CheckAllForSameSource();
					}
					UpdateSelected?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Example: two checked rows sharing link folio X give a count of 1, so the remaining rows
		/// of X in checked-out sections are checked and the event is raised; rows from X and Y give
		/// 2 and stop with an error.
		/// </summary>
		private void btnChangeSource_Click(object sender, EventArgs e)
		{
			if (ChangeSourceSelected != null)
			{
				//...only once source can be changed at a time so show an error message if user is trying to change multiple sources
				if (SelectedLinkedFolioIds.Count > 1)
				{
					//...show the error message and exit
					ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.ErrorUpdateAllFromSameSource"));
					return;
				}
				CheckAllForSameSource();

				ChangeSourceSelected?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Asks for confirmation before raising BreakLinkSelected; any exception thrown by a
		/// handler is logged and not rethrown.
		/// </summary>
		private void btnBreakLink_Click(object sender, EventArgs e)
		{
			try
			{
				if (BreakLinkSelected != null)
				{
					if (ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Linking.AreYouSureBreakLink"),
									  MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						BreakLinkSelected?.Invoke(this, EventArgs.Empty);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.LogException(exc);
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			CloseSelected?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Any close, including from btnClose or CloseView, ends up raising CloseSelected here.
		/// </summary>
		private void LinkManagerView_FormClosing(object sender, FormClosingEventArgs e)
		{
			CloseSelected?.Invoke(this, EventArgs.Empty);
		}

		// change the buttons depending on the rows selected
		private void radGridView1_ValueChanging(object sender, ValueChangingEventArgs e)
		{
			//...do not select the cell if the checkbox is disabled
			if (sender is RadCheckBoxEditor)
			{
				var chkBox = sender as RadCheckBoxEditor;
				if (!chkBox.OwnerElement.Enabled)
				{
					e.Cancel = true;
				}
			}

			// The new value is not yet stored in the cell, so the changing row counts as +1 or -1
			// and the loop then counts the rows already checked. Example: two rows checked and one
			// being unchecked gives -1 + 2 = 1; checking the first row of an empty selection gives
			// 1 + 0 = 1.
			if (!e.Cancel)
			{
				int answer = 0;
				//...if a row was clicked on then returned value will be a boolean
				if (e.NewValue is bool)
				{
					if ((bool)e.NewValue)
					{
						answer = answer + 1;
					}
					else
					{
						answer = answer - 1;
					}
					//...check the other rows now
					for (int i = 0; i < radGridView1.Rows.Count; i++)
					{
						if (radGridView1.Rows[i].Cells[(int)eGridColumns.GridCheckbox].Value is bool)
						{
							if ((bool)radGridView1.Rows[i].Cells[(int)eGridColumns.GridCheckbox].Value)
							{
								answer++;
							}
						}
					}

					//...enable the buttons based off of the rows checked
					DetermineButtonStatus(answer);
				}
			}
		}

		/// <summary>
		/// Replaces the header of the checkbox column with a CheckBoxHeaderCell and refreshes
		/// DocumentCheckedOut so the header is disabled when the document is not checked out.
		/// </summary>
		private void radGridView1_CreateCell(object sender, GridViewCreateCellEventArgs e)
		{
			//...If header cell has been created
			if (e.CellType == typeof(GridHeaderCellElement))
			{
				//...If header cell is in CheckBox column
				if (e.Column.Index == (int)eGridColumns.GridCheckbox )
				{
					//...Create new CheckBoxHeaderCell element
					e.CellElement = new CheckBoxHeaderCell(e.Column, e.Row);
					//....disable unless the document is checked out
					DetermineDocumentCheckedOut?.Invoke(this, EventArgs.Empty);
					if (!DocumentCheckedOut)
					{
						e.CellElement.Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Runs when editing of the Formatting drop-down ends; the row's ids and the chosen value
		/// are stored for ChangeFormatSelected handlers.
		/// </summary>
		private void radGridView1_CellEndEdit(object sender, GridViewCellEventArgs e)
		{
			//...handle the drop down ended event here
			if (e.RowIndex > -1 && e.ColumnIndex == (int)eGridColumns.Formatting)
			{
				var currentBlockId = radGridView1.Rows[e.RowIndex].Cells[(int)eGridColumns.BlockId].Value.ToString();
				CurrentBlockId = new Guid(currentBlockId);
				CurrentLinkFolioId = new Guid(radGridView1.Rows[e.RowIndex].Cells[(int)eGridColumns.LinkFolioId].Value.ToString());
				CurrentSourceId = new Guid(radGridView1.Rows[e.RowIndex].Cells[(int)eGridColumns.SourceId].Value.ToString());
				NewFormat = radGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();

				ChangeFormatSelected?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called for each cell as it is drawn, so the enabled state follows the checkout flags
		/// whenever the grid repaints.
		/// </summary>
		private void radGridView1_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			if (e.RowIndex > -1)
			{
				if (e.CellElement is GridDataCellElement)
				{
					switch (e.ColumnIndex)
					{
						//...source file and location are single click events
						case (int)eGridColumns.SourceFile:
						case (int)eGridColumns.Location:
							{
								e.CellElement.Font = new Font(radGridView1.Font.FontFamily, radGridView1.Font.Size, FontStyle.Underline);
								e.CellElement.ForeColor = Color.Blue;
								break;
							}
						case (int)eGridColumns.Formatting:
							{
								// On the Menu path the format cell needs the document checked out,
								// otherwise the section; rows whose Location is Paragraph are
								// always disabled.
								if (Path == CrossfireLinkingPath.Menu.ToString())
								{
									if (cachedLFDIs[e.RowIndex].Location == CrossfireLinkingLocation.Paragraph.ToString() || !DocumentCheckedOut)
									{
										(e.CellElement as GridDataCellElement).Enabled = false;
									}
									else
									{
										(e.CellElement as GridDataCellElement).Enabled = true;
									}
								}
								else
								{
									if (cachedLFDIs[e.RowIndex].Location == CrossfireLinkingLocation.Paragraph.ToString() || !SectionCheckedOut)
									{
										(e.CellElement as GridDataCellElement).Enabled = false;
									}
									else
									{
										(e.CellElement as GridDataCellElement).Enabled = true;
									}
								}
								break;
							}
						// IsSectionCheckedOut raises DetermineSectionCheckedOut for every checkbox
						// cell drawn and overwrites CurrentBlockId with this row's block.
						case (int)eGridColumns.GridCheckbox:
							{
								//...if this record is not checked out then disable the checkbox
								var blockId = radGridView1.Rows[e.RowIndex].Cells[(int)eGridColumns.BlockId].Value.ToString();
								if( IsSectionCheckedOut(blockId) )
								{
									(e.CellElement as GridDataCellElement).Enabled = true;
								}
								else
                                {
									(e.CellElement as GridDataCellElement).Enabled = false;
								}
									break;
							}
						default:
							{
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Any click on a data row updates CurrentBlockId and CurrentLocation; only the Location
		/// and SourceFile columns raise events.
		/// </summary>
		private void radGridView1_CellClick(object sender, GridViewCellEventArgs e)
		{
			//...handle the highlight event here
			if (e.RowIndex > -1)
			{
				var currentBlockId = radGridView1.Rows[e.RowIndex].Cells[(int)eGridColumns.BlockId].Value.ToString();
				CurrentBlockId = new Guid(currentBlockId);

				//...handle the location event here
				var location = radGridView1.Rows[e.RowIndex].Cells[(int)eGridColumns.Location].Value.ToString();
				CurrentLocation = location;

				if (e.ColumnIndex == (int)eGridColumns.Location)
				{
					HighlightDestinationSelected?.Invoke(this, EventArgs.Empty);
				}

				//...handle the open source event here
				if ((e.ColumnIndex == (int)eGridColumns.SourceFile) && OpenSourceSelected != null)
				{
					//...show a waiting gif
					Cursor cOldCursor = Cursor.Current;
					// A wait cursor shows while OpenSourceSelected handlers run, and the previous
					// cursor is put back after they return.
					Cursor.Current = Cursors.WaitCursor;

					//...fire the open source event
					OpenSourceSelected.Invoke(this, EventArgs.Empty);

					//...reset the cursor to normal
					Cursor.Current = cOldCursor;

				}

			}
		}

		/// <summary>
		/// Text columns show their own cell value as the tip; Status uses Convert.ToString so an
		/// empty cell gives an empty tip; the two link columns show the fixed hint texts.
		/// </summary>
		private void radGridView1_ToolTipTextNeeded(object sender, ToolTipTextNeededEventArgs e)
		{
			if (sender is GridCellElement && (sender as GridCellElement).RowIndex > -1)
			{
				{

					switch ((sender as GridCellElement).ColumnIndex)
					{
						case (int)eGridColumns.SourceLocation:
							{
								e.ToolTipText = radGridView1.Rows[(sender as GridCellElement).RowIndex].Cells[(int)eGridColumns.SourceLocation].Value.ToString();
								break;
							}
						case (int)eGridColumns.NamedRange:
							{
								e.ToolTipText = radGridView1.Rows[(sender as GridCellElement).RowIndex].Cells[(int)eGridColumns.NamedRange].Value.ToString();
								break;
							}
						case (int)eGridColumns.DateLastUpdated:
							{
								e.ToolTipText = radGridView1.Rows[(sender as GridCellElement).RowIndex].Cells[(int)eGridColumns.DateLastUpdated].Value.ToString();
								break;
							}
						case (int)eGridColumns.Status:
							{
								e.ToolTipText = Convert.ToString(radGridView1.Rows[(sender as GridCellElement).RowIndex].Cells[(int)eGridColumns.Status].Value);
								break;
							}
						case (int)eGridColumns.SourceFile:
							{
								e.ToolTipText = cSourceFileToolTip;
								break;
							}
						case (int)eGridColumns.Location:
							{
								e.ToolTipText = cLocationToolTip;
								break;
							}
						default:
							{
								break;
							}
					}
				}

			}
		}

		/// <summary>
		/// Shows a hand over Location and SourceFile data cells; the check on originalCursor saves
		/// the grid's cursor only on entering a link cell, so moving within one does not overwrite
		/// it.
		/// </summary>
		private void radGridView1_MouseMove(object sender, MouseEventArgs e)
		{
			RadElement element = radGridView1.RootElement.ElementTree.GetElementAtPoint(e.Location);
			GridDataCellElement cell = element as GridDataCellElement;

			if (cell != null && cell.RowIndex > -1)
			{
				if (cell.ColumnIndex == (int)eGridColumns.Location || cell.ColumnIndex == (int)eGridColumns.SourceFile)
				{
					if (originalCursor == null)
					{
						originalCursor = radGridView1.Cursor;
						radGridView1.Cursor = Cursors.Hand;
					}
					return;
				}
			}

			if (originalCursor != null)
			{
				radGridView1.Cursor = originalCursor;
				originalCursor = null;
			}
		}

		#endregion RadGridView Events

		#region Private Methods

		/// <summary>
		/// Fills the Formatting combo with the eFormattingOptions names; after sorting the list
		/// reads Destination, Source.
		/// </summary>
		private void LoadFieldDDL()
		{
			GridViewComboBoxColumn dropDownList = radGridView1.Columns[(int)eGridColumns.Formatting] as GridViewComboBoxColumn;

			var ddl = new List<string>();

			if (dropDownList != null)
			{
				ddl.Add(eFormattingOptions.Source.ToString());
				ddl.Add(eFormattingOptions.Destination.ToString());
			}

			ddl.Sort();
			dropDownList.DataSource = ddl;
		}

		/// <summary>
		/// Break Link and Change Source need at least one checked row, the Menu path and a
		/// checked-out document. Update is also enabled by a checked row plus a checked-out
		/// section. Example: one row, another path, section checked out: only Update is enabled.
		/// </summary>
		private void DetermineButtonStatus(int rowSelectedCount)
		{
			//...disable all buttons initially
			btnBreakLink.Enabled = btnUpdate.Enabled = btnChangeSource.Enabled = false;

			if (rowSelectedCount >= 1)
			{
				//...only enable if the path is Crossfire and document is checked out
				if (Path == CrossfireLinkingPath.Menu.ToString() && DocumentCheckedOut)
				{
					btnBreakLink.Enabled = btnUpdate.Enabled = btnChangeSource.Enabled = true;
				}
			}

			//...only enable if a row is checked and the section checked out
			if (rowSelectedCount >= 1 && SectionCheckedOut)
			{
				btnUpdate.Enabled = true;
			}
		}

		/// <summary>
		/// Returns false if any row with the same link folio id as a checked row is unchecked while
		/// its section is checked out; rows in sections not checked out are ignored, and with
		/// nothing checked the result is true.
		/// </summary>
		private bool SelectedAllForSameSource()
		{
			bool allSelected = true;		//...default to true

			//...get all the linked folio id's that are checked
			foreach (var folioId in SelectedLinkedFolioIds)
			{
				//...check all the grid records for that linkfolioid to ensure they are all checked
				for (int i = 0; i < radGridView1.Rows.Count; i++)
				{
					var lfId = radGridView1.Rows[i].Cells[(int)eGridColumns.LinkFolioId].Value.ToString();

					if (folioId == lfId)
					{
						//...only look for document that are checked out
						var blockId = radGridView1.Rows[i].Cells[(int)eGridColumns.BlockId].Value.ToString();
						var sectionCheckedOut = IsSectionCheckedOut(blockId);
						if (sectionCheckedOut)
						{
							if ((bool)radGridView1.Rows[i].Cells[(int)eGridColumns.GridCheckbox].Value == false)
							{
								allSelected = false;
								// Leaves only the row loop; the outer loop continues, but
								// allSelected can never become true again.
								break;
							}
						}
					}
				}
			}
			return allSelected;
		}

		/// <summary>
		/// Checks every unchecked row that shares a link folio id with a checked row and lies in a
		/// checked-out section, matching what SelectedAllForSameSource tests.
		/// </summary>
		private void CheckAllForSameSource()
		{
			//...get all the linked folio id's that are checked
			foreach (var folioId in SelectedLinkedFolioIds)
			{
				//...check all the grid records for that linkfolioid to ensure they are all checked
				for (int i = 0; i < radGridView1.Rows.Count; i++)
				{
					var lfId = radGridView1.Rows[i].Cells[(int)eGridColumns.LinkFolioId].Value.ToString();

					if (folioId == lfId)
					{
						//...only look for documents that are checked out
						var blockId = radGridView1.Rows[i].Cells[(int)eGridColumns.BlockId].Value.ToString();
						var sectionCheckedOut = IsSectionCheckedOut(blockId);

						if (sectionCheckedOut)
						{
							if ((bool)radGridView1.Rows[i].Cells[(int)eGridColumns.GridCheckbox].Value == false)
							{
								radGridView1.Rows[i].Cells[(int)eGridColumns.GridCheckbox].Value = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the block id to CurrentBlockId and raises the event, so the result is whatever
		/// handlers put into SectionCheckedOut; an empty id is sent as Guid.Empty.
		/// </summary>
		private bool IsSectionCheckedOut(string blockId)
		{
			CurrentBlockId = string.IsNullOrEmpty(blockId) ? Guid.Empty : new Guid(blockId);
			DetermineSectionCheckedOut?.Invoke(this, EventArgs.Empty);
			return SectionCheckedOut;
		}

		#endregion Private Methods

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Dispose

		#region Code generated by the Windows Form Designer

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button btnChangeSource;
		private System.Windows.Forms.Button btnBreakLink;
		/// <summary>
		/// Created and initialized in InitializeComponent but never added to the form's controls;
		/// rows are shown in radGridView1.
		/// </summary>
		private Telerik.WinControls.UI.RadGridView LinkManagerGrid;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// The grid the view fills and reads; its columns are added in eGridColumns order.
		/// </summary>
		private Telerik.WinControls.UI.RadGridView radGridView1;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Telerik.WinControls.UI.TableViewDefinition tableViewDefinition1 = new Telerik.WinControls.UI.TableViewDefinition();
			Telerik.WinControls.UI.GridViewCheckBoxColumn gridViewCheckBoxColumn12 = new Telerik.WinControls.UI.GridViewCheckBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn19 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn20 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn21 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn22 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn23 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn24 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewComboBoxColumn gridViewComboBoxColumn33 = new Telerik.WinControls.UI.GridViewComboBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn25 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn26 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn27 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn28 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
			Telerik.WinControls.UI.TableViewDefinition tableViewDefinition2 = new Telerik.WinControls.UI.TableViewDefinition();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.lblMessage = new System.Windows.Forms.Label();
			this.btnChangeSource = new System.Windows.Forms.Button();
			this.btnBreakLink = new System.Windows.Forms.Button();
			this.LinkManagerGrid = new Telerik.WinControls.UI.RadGridView();
			this.btnClose = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.radGridView1 = new Telerik.WinControls.UI.RadGridView();
			((System.ComponentModel.ISupportInitialize)(this.LinkManagerGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.LinkManagerGrid.MasterTemplate)).BeginInit();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).BeginInit();
			this.SuspendLayout();
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(25, 29);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(105, 23);
			this.btnUpdate.TabIndex = 0;
			this.btnUpdate.Text = "&Refresh";
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// lblMessage
			// 
			this.lblMessage.AutoSize = true;
			this.lblMessage.Location = new System.Drawing.Point(22, 9);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(0, 13);
			this.lblMessage.TabIndex = 1;
			// 
			// btnChangeSource
			// 
			this.btnChangeSource.Location = new System.Drawing.Point(136, 29);
			this.btnChangeSource.Name = "btnChangeSource";
			this.btnChangeSource.Size = new System.Drawing.Size(105, 23);
			this.btnChangeSource.TabIndex = 2;
			this.btnChangeSource.Text = "Change &Source";
			this.btnChangeSource.UseVisualStyleBackColor = true;
			this.btnChangeSource.Click += new System.EventHandler(this.btnChangeSource_Click);
			// 
			// btnBreakLink
			// 
			this.btnBreakLink.Location = new System.Drawing.Point(247, 29);
			this.btnBreakLink.Name = "btnBreakLink";
			this.btnBreakLink.Size = new System.Drawing.Size(105, 23);
			this.btnBreakLink.TabIndex = 3;
			this.btnBreakLink.Text = "&Break Link";
			this.btnBreakLink.UseVisualStyleBackColor = true;
			this.btnBreakLink.Click += new System.EventHandler(this.btnBreakLink_Click);
			// 
			// LinkManagerGrid
			// 
			this.LinkManagerGrid.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.LinkManagerGrid.Location = new System.Drawing.Point(11, 12);
			// 
			// 
			// 
			this.LinkManagerGrid.MasterTemplate.ViewDefinition = tableViewDefinition1;
			this.LinkManagerGrid.Name = "LinkManagerGrid";
			// 
			// 
			// 
			this.LinkManagerGrid.RootElement.ControlBounds = new System.Drawing.Rectangle(11, 12, 240, 150);
			this.LinkManagerGrid.Size = new System.Drawing.Size(240, 150);
			this.LinkManagerGrid.TabIndex = 0;
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(941, 482);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(105, 23);
			this.btnClose.TabIndex = 7;
			this.btnClose.Text = "&Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.radGridView1);
			this.panel1.Location = new System.Drawing.Point(25, 58);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(1041, 415);
			this.panel1.TabIndex = 8;
			// 
			// radGridView1
			// 
			this.radGridView1.AutoScroll = true;
			this.radGridView1.AutoSizeRows = true;
			this.radGridView1.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.radGridView1.Cursor = System.Windows.Forms.Cursors.Default;
			this.radGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.radGridView1.EnterKeyMode = Telerik.WinControls.UI.RadGridViewEnterKeyMode.EnterMovesToNextRow;
			this.radGridView1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.radGridView1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radGridView1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.radGridView1.Location = new System.Drawing.Point(0, 0);
			// 
			// 
			// 
			this.radGridView1.MasterTemplate.AllowAddNewRow = false;
			this.radGridView1.MasterTemplate.AllowCellContextMenu = false;
			this.radGridView1.MasterTemplate.AllowColumnChooser = false;
			this.radGridView1.MasterTemplate.AllowColumnHeaderContextMenu = false;
			this.radGridView1.MasterTemplate.AllowColumnReorder = false;
			this.radGridView1.MasterTemplate.AllowDeleteRow = false;
			this.radGridView1.MasterTemplate.AllowDragToGroup = false;
			this.radGridView1.MasterTemplate.AutoGenerateColumns = false;
			this.radGridView1.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
			gridViewCheckBoxColumn12.AllowFiltering = false;
			gridViewCheckBoxColumn12.AllowSort = false;
			gridViewCheckBoxColumn12.EnableExpressionEditor = false;
			gridViewCheckBoxColumn12.EnableHeaderCheckBox = true;
			gridViewCheckBoxColumn12.MaxWidth = 30;
			gridViewCheckBoxColumn12.MinWidth = 20;
			gridViewCheckBoxColumn12.Name = "chkSelect";
			gridViewCheckBoxColumn12.StretchVertically = false;
			gridViewCheckBoxColumn12.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
			gridViewCheckBoxColumn12.Width = 20;
			gridViewTextBoxColumn19.EnableExpressionEditor = false;
			gridViewTextBoxColumn19.HeaderText = "Id";
			gridViewTextBoxColumn19.IsVisible = false;
			gridViewTextBoxColumn19.MaxWidth = 70;
			gridViewTextBoxColumn19.Name = "BlockId";
			gridViewTextBoxColumn19.ReadOnly = true;
			gridViewTextBoxColumn19.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn19.Width = 63;
			gridViewTextBoxColumn20.EnableExpressionEditor = false;
			gridViewTextBoxColumn20.HeaderText = "Source Location";
			gridViewTextBoxColumn20.MaxWidth = 450;
			gridViewTextBoxColumn20.Name = "ObjectRelativeLocation";
			gridViewTextBoxColumn20.ReadOnly = true;
			gridViewTextBoxColumn20.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn20.Width = 143;
			gridViewTextBoxColumn20.WrapText = true;
			gridViewTextBoxColumn21.EnableExpressionEditor = false;
			gridViewTextBoxColumn21.HeaderText = "Source File";
			gridViewTextBoxColumn21.MaxWidth = 450;
			gridViewTextBoxColumn21.Name = "ObjectName";
			gridViewTextBoxColumn21.ReadOnly = true;
			gridViewTextBoxColumn21.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn21.Width = 143;
			gridViewTextBoxColumn21.WrapText = true;
			gridViewTextBoxColumn22.EnableExpressionEditor = false;
			gridViewTextBoxColumn22.HeaderText = "Named Range";
			gridViewTextBoxColumn22.MaxWidth = 250;
			gridViewTextBoxColumn22.Name = "MyRangeName";
			gridViewTextBoxColumn22.ReadOnly = true;
			gridViewTextBoxColumn22.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn22.Width = 117;
			gridViewTextBoxColumn22.WrapText = true;
			gridViewTextBoxColumn23.EnableExpressionEditor = false;
			gridViewTextBoxColumn23.HeaderText = "Section Name";
			gridViewTextBoxColumn23.MaxWidth = 250;
			gridViewTextBoxColumn23.Name = "MySectionName";
			gridViewTextBoxColumn23.ReadOnly = true;
			gridViewTextBoxColumn23.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn23.Width = 117;
			gridViewTextBoxColumn23.WrapText = true;
			gridViewTextBoxColumn24.EnableExpressionEditor = false;
			gridViewTextBoxColumn24.HeaderText = "Location";
			gridViewTextBoxColumn24.MaxWidth = 250;
			gridViewTextBoxColumn24.Name = "Location";
			gridViewTextBoxColumn24.ReadOnly = true;
			gridViewTextBoxColumn24.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn24.Width = 77;
			gridViewTextBoxColumn24.WrapText = true;
			gridViewComboBoxColumn33.EnableExpressionEditor = false;
			gridViewComboBoxColumn33.HeaderText = "Formatting";
			gridViewComboBoxColumn33.MaxWidth = 250;
			gridViewComboBoxColumn33.Name = "FormattingOption";
			gridViewComboBoxColumn33.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewComboBoxColumn33.Width = 80;
			gridViewTextBoxColumn25.EnableExpressionEditor = false;
			gridViewTextBoxColumn25.HeaderText = "Date Last Update";
			gridViewTextBoxColumn25.MaxWidth = 250;
			gridViewTextBoxColumn25.Name = "DateLastUpdate";
			gridViewTextBoxColumn25.ReadOnly = true;
			gridViewTextBoxColumn25.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn25.Width = 143;
			gridViewTextBoxColumn25.WrapText = true;
			gridViewTextBoxColumn26.EnableExpressionEditor = false;
			gridViewTextBoxColumn26.HeaderText = "Status";
			gridViewTextBoxColumn26.MaxWidth = 750;
			gridViewTextBoxColumn26.Name = "Message";
			gridViewTextBoxColumn26.ReadOnly = true;
			gridViewTextBoxColumn26.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn26.Width = 188;
			gridViewTextBoxColumn26.WrapText = true;
			gridViewTextBoxColumn27.EnableExpressionEditor = false;
			gridViewTextBoxColumn27.HeaderText = "Link Book Id";
			gridViewTextBoxColumn27.IsVisible = false;
			gridViewTextBoxColumn27.MaxWidth = 50;
			gridViewTextBoxColumn27.Name = "LinkFolioId";
			gridViewTextBoxColumn27.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			gridViewTextBoxColumn28.EnableExpressionEditor = false;
			gridViewTextBoxColumn28.HeaderText = "Source Id";
			gridViewTextBoxColumn28.IsVisible = false;
			gridViewTextBoxColumn28.MaxWidth = 50;
			gridViewTextBoxColumn28.Name = "SourceId";
			gridViewTextBoxColumn28.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
			this.radGridView1.MasterTemplate.Columns.Add(gridViewCheckBoxColumn12);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn19);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn20);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn21);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn22);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn23);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn24);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewComboBoxColumn33);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn25);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn26);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn27);
			this.radGridView1.MasterTemplate.Columns.Add(gridViewTextBoxColumn28);
			this.radGridView1.MasterTemplate.EnableAlternatingRowColor = true;
			this.radGridView1.MasterTemplate.EnableFiltering = true;
			this.radGridView1.MasterTemplate.EnableGrouping = false;
			this.radGridView1.MasterTemplate.EnableSorting = false;
			this.radGridView1.MasterTemplate.SelectionMode = Telerik.WinControls.UI.GridViewSelectionMode.FullRowSelect;
			this.radGridView1.MasterTemplate.ViewDefinition = tableViewDefinition2;
			this.radGridView1.Name = "radGridView1";
			this.radGridView1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 1);
			this.radGridView1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			// 
			// 
			// 
			this.radGridView1.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 240, 150);
			this.radGridView1.ShowCellErrors = false;
			this.radGridView1.ShowGroupPanel = false;
			this.radGridView1.ShowRowErrors = false;
			this.radGridView1.Size = new System.Drawing.Size(1041, 415);
			this.radGridView1.TabIndex = 5;
			this.radGridView1.Text = "Adaptive Links";
			this.radGridView1.CreateCell += new Telerik.WinControls.UI.GridViewCreateCellEventHandler(this.radGridView1_CreateCell);
			this.radGridView1.CellFormatting += new Telerik.WinControls.UI.CellFormattingEventHandler(this.radGridView1_CellFormatting);
			this.radGridView1.CellEndEdit += new Telerik.WinControls.UI.GridViewCellEventHandler(this.radGridView1_CellEndEdit);
			this.radGridView1.ValueChanging += new Telerik.WinControls.UI.ValueChangingEventHandler(this.radGridView1_ValueChanging);
			this.radGridView1.CellClick += new Telerik.WinControls.UI.GridViewCellEventHandler(this.radGridView1_CellClick);
			this.radGridView1.ToolTipTextNeeded += new Telerik.WinControls.ToolTipTextNeededEventHandler(this.radGridView1_ToolTipTextNeeded);
			this.radGridView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.radGridView1_MouseMove);
			// 
			// LinkManagerView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1069, 514);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnBreakLink);
			this.Controls.Add(this.btnChangeSource);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.btnUpdate);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "LinkManagerView";
			this.ShowIcon = false;
			this.Text = "Manage Links";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LinkManagerView_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.LinkManagerGrid.MasterTemplate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.LinkManagerGrid)).EndInit();
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
