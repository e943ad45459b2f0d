/*
 * Shows, in a tree, the link details of the current selection in a Word document container.
 * RegisterWith subscribes to the designer event router's SelectedRegionChanged event. The handler
 * drops events for other containers, wraps the selection in a ReportRegion and passes it to
 * SheetSelectionChanged. That method moves the work onto the UI thread; PopulateTree then clears
 * the tree and rebuilds it from the selected linked string id. The public IgnoreEvents flag is
 * shared by selection handling and the popup handlers. The right-click handler raises it while it
 * changes the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Crossfire.Data;
using ElvaVio.Common;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.DesignerControls.Excel;
using Briterel.Crossfire.Presenters.Events;
using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Common.Data;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using Jalvono.MAX.Common.Data.Linking;
using System.Globalization;
using Syncfusion.Windows.Forms.Tools;
using Syncfusion.Drawing;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
    /// <summary>
    /// This control displays information about the Word data and block selections in the current report.
    /// </summary>
    public class UserControlCellProperties : UserControl, IDesignerHandler
    {
        /// <summary>
        /// Matches SheetSelectionChanged's parameters so BeginInvoke can marshal its three
        /// arguments onto the UI thread.
        /// </summary>
        private delegate void OnSheetSelectionChange(DocumentContainerIdentity documentContainerId, ReportRegion region, INoteTagger noteTagger);

        /// <summary>
        /// Override default system dock behavior so we can back it in the persisted layout settings.
        /// </summary>
        public new DockStyle Dock { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether selection and popup events are ignored.
        /// </summary>
        public bool IgnoreEvents { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControlCellProperties"/> class.
        /// </summary>
        public UserControlCellProperties()
        {
            InitializeComponent();

            // Creates one separate TreeNodeState per value of the TreeNodeStates enum, so a
            // three-value enum gives a three-element array indexed by enum position.
            treeNodeStates = Enumerable.Range(0, Enum.GetValues(typeof(TreeNodeStates)).Length).Select(i => new TreeNodeState()).ToArray();

            // The state at index 1, the second enum position, starts expanded.
            treeNodeStates[1].IsExpanded = true;
        }

        /// <summary>
        /// Only this constructor sets the identity that designerEventRouter_SelectedRegionChanged
        /// compares against; the parameterless constructor leaves it null.
        /// </summary>
        public UserControlCellProperties(DocumentContainerIdentity documentContainerIdentity): this()
        {
            this.documentContainerIdentity = documentContainerIdentity ?? throw new ArgumentNullException(nameof(documentContainerIdentity));
        }

        /// <summary>
        /// Calls Unregister first, so registering again never leaves a second subscription on an
        /// earlier router. A null manager, or a manager with no router, leaves the control
        /// detached.
        /// </summary>
        public void RegisterWith(IDesignerManager designerManager)
        {
            Unregister();
            if (designerManager == null)
            {
                return;
            }

            designerEventRouter = designerManager.DesignerEventRouter;
            if (designerEventRouter != null)
            {
                designerEventRouter.RegisterEventHandler(this);
                ConnectDesignerHandlers();
            }
        }

        /// <summary>
        /// Sets the router to null only after DisconnectDesignerHandlers, which still needs it. Any
        /// later call does nothing.
        /// </summary>
        public void Unregister()
        {
            if (designerEventRouter != null)
            {
                designerEventRouter.UnRegisterEventHandler(this);
                DisconnectDesignerHandlers();
                designerEventRouter = null;
            }
        }

        /// <summary>
        /// Must stay paired with DisconnectDesignerHandlers so that the += here is matched by the
        /// -= there.
        /// </summary>
        private void ConnectDesignerHandlers()
        {
            designerEventRouter.SelectedRegionChanged += designerEventRouter_SelectedRegionChanged;
        }

        private void DisconnectDesignerHandlers()
        {
            designerEventRouter.SelectedRegionChanged -= designerEventRouter_SelectedRegionChanged;
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.MenuItem separatorMenuItem;
        private System.Windows.Forms.MenuItem menuItem2;
        protected System.Windows.Forms.MenuItem calendarItemsSeparator;
        protected System.Windows.Forms.MenuItem relativeSwitchMenuItem;
        protected System.Windows.Forms.MenuItem absoluteSwitchMenuItem;
        protected System.Windows.Forms.MenuItem cmiDelete;
        protected System.Windows.Forms.MenuItem cmiViewEdit;
        protected System.Windows.Forms.MenuItem replaceMenuItem;
        protected System.Windows.Forms.MenuItem findMenuItem;
        private System.Windows.Forms.ContextMenu contextMenu;
        private TreeViewAdv treeView;
        /// <summary>
        /// Selection events whose DocumentContainerId differs from this value are ignored.
        /// </summary>
        private readonly DocumentContainerIdentity documentContainerIdentity;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Detaches from the router so that it no longer raises events into a disposed control.
            if (disposing)
            {
                Unregister();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserControlCellProperties));
            Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo treeNodeAdvStyleInfo1 = new Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.findMenuItem = new System.Windows.Forms.MenuItem();
            this.replaceMenuItem = new System.Windows.Forms.MenuItem();
            this.separatorMenuItem = new System.Windows.Forms.MenuItem();
            this.cmiDelete = new System.Windows.Forms.MenuItem();
            this.cmiViewEdit = new System.Windows.Forms.MenuItem();
            this.calendarItemsSeparator = new System.Windows.Forms.MenuItem();
            this.relativeSwitchMenuItem = new System.Windows.Forms.MenuItem();
            this.absoluteSwitchMenuItem = new System.Windows.Forms.MenuItem();
            this.treeView = new Syncfusion.Windows.Forms.Tools.TreeViewAdv();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.treeView.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.findMenuItem,
            this.replaceMenuItem,
            this.separatorMenuItem,
            this.cmiDelete,
            this.cmiViewEdit,
            this.calendarItemsSeparator,
            this.relativeSwitchMenuItem,
            this.absoluteSwitchMenuItem});
            // 
            // findMenuItem
            // 
            this.findMenuItem.Index = 0;
            resources.ApplyResources(this.findMenuItem, "findMenuItem");
            // 
            // replaceMenuItem
            // 
            this.replaceMenuItem.Index = 1;
            resources.ApplyResources(this.replaceMenuItem, "replaceMenuItem");
            // 
            // separatorMenuItem
            // 
            this.separatorMenuItem.Index = 2;
            resources.ApplyResources(this.separatorMenuItem, "separatorMenuItem");
            // 
            // cmiDelete
            // 
            this.cmiDelete.Index = 3;
            resources.ApplyResources(this.cmiDelete, "cmiDelete");
            // 
            // cmiViewEdit
            // 
            this.cmiViewEdit.Index = 4;
            resources.ApplyResources(this.cmiViewEdit, "cmiViewEdit");
            // 
            // calendarItemsSeparator
            // 
            this.calendarItemsSeparator.Index = 5;
            resources.ApplyResources(this.calendarItemsSeparator, "calendarItemsSeparator");
            // 
            // relativeSwitchMenuItem
            // 
            this.relativeSwitchMenuItem.Index = 6;
            resources.ApplyResources(this.relativeSwitchMenuItem, "relativeSwitchMenuItem");
            // 
            // absoluteSwitchMenuItem
            // 
            this.absoluteSwitchMenuItem.Index = 7;
            resources.ApplyResources(this.absoluteSwitchMenuItem, "absoluteSwitchMenuItem");
            // 
            // menuItem2
            // 
            this.menuItem2.Index = -1;
            resources.ApplyResources(this.menuItem2, "menuItem2");
            // 
            // treeView
            // 
            this.treeView.AccelerateScrolling = Syncfusion.Windows.Forms.AccelerateScrollingBehavior.Horizontal | Syncfusion.Windows.Forms.AccelerateScrollingBehavior.Vertical;
            this.treeView.BackgroundColor = new Syncfusion.Drawing.BrushInfo(System.Drawing.SystemColors.Window);
            treeNodeAdvStyleInfo1.EnsureDefaultOptionedChild = true;
            this.treeView.BaseStylePairs.AddRange(new Syncfusion.Windows.Forms.Tools.StyleNamePair[] {
            new Syncfusion.Windows.Forms.Tools.StyleNamePair("Standard", treeNodeAdvStyleInfo1)});
            this.treeView.BeforeTouchSize = new System.Drawing.Size(250, 290);
            this.treeView.ContextMenu = this.contextMenu;
            resources.ApplyResources(this.treeView, "treeView");
            this.treeView.HelpTextControl.BackColor = System.Drawing.SystemColors.Info;
            this.treeView.HelpTextControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeView.HelpTextControl.Location = ((System.Drawing.Point)(resources.GetObject("treeView.HelpTextControl.Location")));
            this.treeView.HelpTextControl.Name = "helpText";
            this.treeView.HelpTextControl.Size = ((System.Drawing.Size)(resources.GetObject("treeView.HelpTextControl.Size")));
            this.treeView.HelpTextControl.TabIndex = ((int)(resources.GetObject("treeView.HelpTextControl.TabIndex")));
            this.treeView.HelpTextControl.Text = resources.GetString("treeView.HelpTextControl.Text");
            this.treeView.HelpTextControl.BeforePopup += new System.ComponentModel.CancelEventHandler(this.HelpTextControl_BeforePopup);
            this.treeView.InactiveSelectedNodeForeColor = System.Drawing.SystemColors.ControlText;
            this.treeView.MetroColor = System.Drawing.Color.FromArgb(((int)(((byte)(22)))), ((int)(((byte)(165)))), ((int)(((byte)(220)))));
            this.treeView.Name = "treeView";
            this.treeView.SelectedNodeForeColor = System.Drawing.SystemColors.HighlightText;
            this.treeView.SelectionMode = Syncfusion.Windows.Forms.Tools.TreeSelectionMode.MultiSelectSameLevel;
            this.treeView.ToolTipControl.BackColor = System.Drawing.SystemColors.Info;
            this.treeView.ToolTipControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeView.ToolTipControl.Location = ((System.Drawing.Point)(resources.GetObject("treeView.ToolTipControl.Location")));
            this.treeView.ToolTipControl.Name = "toolTip";
            this.treeView.ToolTipControl.Size = ((System.Drawing.Size)(resources.GetObject("treeView.ToolTipControl.Size")));
            this.treeView.ToolTipControl.TabIndex = ((int)(resources.GetObject("treeView.ToolTipControl.TabIndex")));
            this.treeView.ToolTipControl.Text = resources.GetString("treeView.ToolTipControl.Text");
            this.treeView.ToolTipControl.BeforePopup += new System.ComponentModel.CancelEventHandler(this.ToolTipControl_BeforePopup);
            this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseDown);
            // 
            // UserControlCellProperties
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeView);
            this.Name = "UserControlCellProperties";
            this.treeView.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Sized and initialised in the parameterless constructor, one entry per TreeNodeStates
        /// value.
        /// </summary>
        private readonly TreeNodeState[] treeNodeStates;                          // Tree node states
        /// <summary>
        /// Set once Dock has been copied to the base control on the first paint.
        /// </summary>
        bool dockSet;
        private IDesignerEventRouter designerEventRouter;

        /// <summary>
        /// On a right click, makes the selection match the clicked node before the context menu
        /// opens. If nothing is selected, the node under the pointer is selected, which may be
        /// null. If the clicked node is already part of a multi-selection, that selection is kept,
        /// so the menu acts on every selected node.
        /// </summary>
        private void treeView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right || IgnoreEvents)
            {
                return;
            }

            // Restored in the finally block, so an exception while selecting cannot leave popups
            // and selection events suppressed.
            var ignoreEvents = IgnoreEvents;
            try
            {
                IgnoreEvents = true;
                if (treeView.SelectedNode == null)
                {
                    treeView.SelectedNode = treeView.GetNodeAtPoint(e.X, e.Y);
                }
                else
                {
                    var clickedNode = treeView.GetNodeAtPoint(e.X, e.Y);
                    if (!treeView.SelectedNodes.Contains(clickedNode))
                    {
                        treeView.SelectedNode = treeView.GetNodeAtPoint(e.X, e.Y);
                    }
                }
            }
            finally
            {
                IgnoreEvents = ignoreEvents;
            }
        }

        /// <summary>
        /// The help text popup is given this control's parent on its first popup. It is cancelled
        /// while events are ignored.
        /// </summary>
        private void HelpTextControl_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (treeView.HelpTextControl.ParentControl == null)
            {
                treeView.HelpTextControl.ParentControl = this.Parent;
            }
            if (IgnoreEvents)
            {
                e.Cancel = true;
            }
        }

        private void ToolTipControl_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Finds the node under the cursor. The tooltip is cancelled while events are ignored,
            // or when that node has help text, so the help text popup is shown instead.
            TreeNodeAdv node = treeView.GetNodeAtPoint(treeView.PointToClient(Cursor.Position));
            if (IgnoreEvents)
            {
                e.Cancel = true;
            }
            else if (node != null && !string.IsNullOrEmpty(node.HelpText))
            {
                e.Cancel = true;
            }
        }

        private void PopulateTree(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            Logger.WriteVerbose($"PopulateTree for {documentContainerId}");

            // Clears the tree first, so a selection with no valid linked block leaves the tree
            // empty.
            treeView.Nodes.Clear();

            // The id may be null, empty or not a GUID; BuildLinkDetailNode checks each of these
            // cases.
            var blockId = WordControlsInteractionManager.GetCurrentlySelectedLinkedStringId(documentContainerId, noteTagger);
            BuildLinkDetailNode(documentContainerId, blockId);
        }

        /// <summary>
        /// Worksheet selection changed.
        /// </summary>
        /// <param name="documentContainerId">Document Container Identity</param>
        /// <param name="region">New ReportRegion</param>
        public void SheetSelectionChanged(DocumentContainerIdentity documentContainerId, ReportRegion region, INoteTagger noteTagger)
        {
            // A null region throws even while events are ignored. An empty region returns without
            // clearing the tree, so the previous details stay visible.
            if (region == null)
            {
                throw new ArgumentNullException(nameof(region));
            }

            if (IgnoreEvents)
            {
                return;
            }

            if (region.Count == 0)
            {
                return;
            }

            // BeginInvoke posts the call without waiting. The lambda ignores its own parameters
            // and calls this method again with the captured values on the UI thread, where
            // IgnoreEvents is checked a second time.
            if (InvokeRequired)
            {
                BeginInvoke(new OnSheetSelectionChange((documentContainerId1, region1, noteTagger1) =>
                {
                    SheetSelectionChanged(documentContainerId, region, noteTagger);
                }), documentContainerId, region, noteTagger);
            }
            else
            {
                RefreshCellProperties(documentContainerId, noteTagger);
            }
        }

        private void BuildLinkDetailNode(DocumentContainerIdentity documentContainerId, string blockId)
        {
            Logger.WriteVerbose($"Creating link detail for {documentContainerId}");

            // No nodes are added when there is no Word data, when the id is empty, or when
            // Guid.TryParse rejects it.
            WordDocumentData data = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerId);
            if(data == null)
            {
                // Not currently editing a folio, so should not happen ever
                return;
            }

            if (string.IsNullOrEmpty(blockId))
            {
                return;
            }

            if(!Guid.TryParse(blockId, out Guid blockIdValue))
            {
                return;
            }


            // The root node appears only for a parsable block id. If no link info is found, the
            // root is shown alone.
            TreeNodeAdv rootNode = new TreeNodeAdv(Strings.LinkedDetail)
            {
                Tag = RootTreeNodeType.CrossfireLinking
            };

            treeView.Nodes.Add(rootNode);
            rootNode.ExpandAll();

            if(!data.MyFolioProperties.MyLinks.TryGetLinkInfoToUpdateByBlockId(blockIdValue, out LinkedFolioInfo linkedFolioInfo))
            {
                // A linked range whose linked source is not set is a valid case, so nothing more to do at this point.
                return;
            }

            // The file node shows the linked folio header's ObjectName, formatted with the current
            // culture.
            TreeNodeAdv fileChildNode = new TreeNodeAdv(string.Format(CultureInfo.CurrentCulture, Strings.LinkedDetailFile, linkedFolioInfo.MyHeader.ObjectName));
            rootNode.Nodes.Add(fileChildNode);

            // Only the first source link is used. A null SourceLinks gives null here, so the
            // pattern match fails and no range node is added.
            var rangeLinkDetail = linkedFolioInfo.SourceLinks?.FirstOrDefault();
            // A range node is added only for Excel link details, showing the range name.
            if(rangeLinkDetail is SourceExcelLinkDetail excelNamedLinkDetail)
            {
                TreeNodeAdv cellChildNode = new TreeNodeAdv(string.Format(CultureInfo.CurrentCulture, Strings.LinkedDetailRange, excelNamedLinkDetail.MyRangeName));
                rootNode.Nodes.Add(cellChildNode);
            }

            // Expanded again because the child nodes were added after the first ExpandAll.
            rootNode.ExpandAll();
        }

        private void RefreshCellProperties(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger)
        {
            Logger.WriteVerbose($"RefreshCellProperties for {documentContainerId}");

            PopulateTree(documentContainerId, noteTagger);
        }

        void designerEventRouter_SelectedRegionChanged(object sender, SelectedRegionChangedArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Several instances can share the router, and each handles only its own container's
            // selections.
            if (args.DocumentContainerId != documentContainerIdentity)
            {
                return;            // Not a Cell Properties managed control
            }

            // Without Word data for the container, no ReportRegion can be built, so the update is
            // skipped.
            WordDocumentData data = DocumentDataManager.TheMgr.GetWordDocumentData(args.DocumentContainerId);
            if (data == null)
            {
                return;
            }

            SheetSelectionChanged(args.DocumentContainerId, new ReportRegion(data, args.SelectedRegion), args.NoteTagger);
        }

        /// <summary>
        /// Because the Dock property hides the base one, setting it does not change layout. It is
        /// applied to the base control once, on the first paint, and later changes to Dock are
        /// ignored.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!dockSet)
            {
                base.Dock = Dock;
                dockSet = true;
            }
            base.OnPaint(e);
        }
    }
}
