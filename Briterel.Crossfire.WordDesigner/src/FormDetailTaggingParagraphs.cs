using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.Presenters;
using ElvaVio.Common.Office;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Syncfusion.Windows.Forms.Grid;
using Jalvono.MAX.Client.DocumentInterface.Data;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The FormDetailTaggingParagraphs class is a form for tagging paragraph values.
    /// </summary>
    public class FormDetailTaggingParagraphs : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private DetailTaggingParagraphs detailTaggingParagraphs1;

        /// <summary>
        /// Gets or sets the ParentSectionId property.
        /// </summary>
        public string ParentSectionId
        {
            get
            {
                return detailTaggingParagraphs1.ParentSectionId;
            }
            set
            {
                detailTaggingParagraphs1.ParentSectionId = value;
            }
        }

        /// <summary>
        /// Gets the selected range info.
        /// </summary>
        public GridRangeInfo SelectedRangeInfo
        {
            get
            {
                return detailTaggingParagraphs1.SelectedRangeInfo;
            }
        }

        /// <summary>
        /// Creates a new FormDetailTaggingParagraphs instance.
        /// </summary>
        public FormDetailTaggingParagraphs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new FormDetailTaggingParagraphs instance with a parent noteBlock, document name, and id.
        /// </summary>
        /// <param name="parentNoteBlock"><see cref="INoteTagger"/> parent noteBlock.</param>
        /// <param name="documentName"><see cref="string"/> document name.</param>
        /// <param name="id"><see cref="DocumentContainerIdentity"/> document container id.</param>
        public FormDetailTaggingParagraphs(INoteTagger parentNoteBlock, string documentName, DocumentContainerIdentity id)
            : this()
        {
            // Only the document name is checked. The note tagger and the container id are passed
            // on even if they are null.
            if (string.IsNullOrEmpty(documentName))
            {
                throw new ArgumentException("The document name cannot be null or empty.", "documentName");
            }

            detailTaggingParagraphs1.ParentNoteblock = parentNoteBlock;
            detailTaggingParagraphs1.DocumentContainerId = id;
            // This replaces the default title that InitializeComponent sets, using the document
            // name.
            Text = string.Format(
                CultureInfo.CurrentCulture,
                WordStrings.ParagraphLinksWindowTitleFormat,
                documentName);
        }

        /// <summary>
        /// Event fired when the OK button is clicked.
        /// </summary>
        public event EventHandler OkClicked
        {
            // Handlers are attached directly to the inner control, so OK clicks reach them with
            // that control as the sender.
            add { detailTaggingParagraphs1.OkClicked += value; }
            remove { detailTaggingParagraphs1.OkClicked -= value; }
        }

        /// <summary>
        /// Event fired when the form is closed.
        /// </summary>
        public event EventHandler ParagraphClosed;

        private void FormDetailTaggingParagraphs_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (ParagraphClosed != null)
            {
                // The sender passed to listeners is the inner tagging control, not this form. The
                // null check skips raising the event when nobody has subscribed.
                ParagraphClosed(detailTaggingParagraphs1, new EventArgs());
            }
        }

        /// <summary>
        /// Loads the Number Values.
        /// </summary>
        /// <param name="clientParagraphNumbers">
        /// <see cref="ClientParagraphNumbersBase"/> containing the client paragraph
        /// numbers.
        /// </param>
        public void LoadNumberValues(ClientParagraphNumbersBase clientParagraphNumbers)
        {
            detailTaggingParagraphs1.LoadNumberValues(clientParagraphNumbers);
        }

        /// <summary>
        /// Builds a list holding the selected range.
        /// </summary>
        public void ApplyMarkupToActiveRegion()
        {
            List<GridRangeInfo> rangesList = new List<GridRangeInfo>();
            rangesList.Add(detailTaggingParagraphs1.SelectedRangeInfo);
        }

        /// <summary>
        /// Applies the Crossfire link tree item.
        /// </summary>
        /// <param name="item"><see cref="CrossfireLinkTreeItem"/> item.</param>
        public void ApplyCrossfireLinkTreeItem(CrossfireLinkTreeItem item)
        {
            detailTaggingParagraphs1.ApplyCrossfireLinkTreeItem(item);
        }

        /// <summary>
        /// Assigns the nugget folio cache to the item on the selected row and redisplays that row.
        /// </summary>
        /// <param name="nfc"><see cref="DocumentNuggetFolioCache"/>nuggetFolioCache.</param>
        public void RefreshSelectedRow(DocumentNuggetFolioCache nfc)
        {
            // The grid's row numbers start at 1 and the list's indexes start at 0, so grid row 3
            // maps to list element 2. A row must be selected, and Top must fall between 1 and the
            // number of items, or the lookup fails.
            int eltIndex = detailTaggingParagraphs1.SelectedRangeInfo.Top - 1; // selection rows are zero based
            ParagraphNumberItemBase item = detailTaggingParagraphs1.MyParagraphNumbers.ListNumericItems[eltIndex];
            item.MyNuggetFolioCache = nfc;
            // Adding 1 back converts the list index to a grid row, so the row that is redisplayed
            // is the same row that was selected.
            detailTaggingParagraphs1.DisplayNumericItemOnRow(item, eltIndex + 1); // rows are one based.
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Nothing in InitializeComponent assigns components, so it can stay null, and the
            // check prevents calling Dispose on null.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            detailTaggingParagraphs1 = new DetailTaggingParagraphs();
            SuspendLayout();
            //
            // detailTaggingParagraphs1
            //
            detailTaggingParagraphs1.Dock = DockStyle.Fill;
            detailTaggingParagraphs1.Location = new Point(0, 0);
            detailTaggingParagraphs1.MyParagraphNumbers = null;
            detailTaggingParagraphs1.Name = "detailTaggingParagraphs1";
            detailTaggingParagraphs1.ParentNoteblock = null;
            detailTaggingParagraphs1.SelectionMode = SelectionMode.None;
            detailTaggingParagraphs1.Size = new Size(784, 442);
            detailTaggingParagraphs1.TabIndex = 0;
            //
            // FormDetailTaggingParagraphs
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(784, 442);
            ControlBox = false;
            Controls.Add(detailTaggingParagraphs1);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Name = "FormDetailTaggingParagraphs";
            Text = StringResourceUtility.GetString("CrossfireTaggingParagraph");
            FormClosed += new FormClosedEventHandler(FormDetailTaggingParagraphs_FormClosed);
            ResumeLayout(false);
        }
    }
}
