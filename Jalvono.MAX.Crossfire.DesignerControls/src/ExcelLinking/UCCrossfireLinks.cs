/*
 * Shows linked workbook sources as a tree and lets the user drag a cell-level range into the
 * document, apply a range to the current selection, or refresh a source. A presenter pushes each
 * source in through AddToTree, which adds a top-level node or rebuilds the matching one. Menu and
 * drag handlers read the selected node's item back from its Tag. Apply and refresh go back through
 * MyPresenter. Dragging hands a LinkItemInfo, built with this control's document container
 * identity, to the shared drag-drop manager.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using Syncfusion.Windows.Forms.Tools;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Windows;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
	/// <summary>
	/// Tree of linked workbook sources. Root nodes are the workbooks, and every node's Tag holds the
	/// CrossfireLinkTreeItem it was built from.
	/// </summary>
	public class UCCrossfireLinks : UserControl, IUCCrossfireLinksView
	{
		/// <summary>
		/// Receives apply and refresh requests from the context menu; it is used without a null
		/// check, so assign it before the menu can be clicked.
		/// </summary>
		public ILinkCreatorPresenter MyPresenter;

		private TreeNodeAdv dropNode = null;

		/// <summary>
		/// Passed into each LinkItemInfo a drag starts; it keeps its default value when the
		/// parameterless constructor is used.
		/// </summary>
		private DocumentContainerIdentity documentContainerId;

		private System.ComponentModel.IContainer components;
		private ContextMenuStrip cmsTVCrossfireLinks;
		private ToolStripMenuItem miApplyMarkupToSelection;
		private ToolStripMenuItem miRefreshView;
		private TreeViewAdv tvCrossfireLinks = new TreeViewAdv();

		public UCCrossfireLinks()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chains to the parameterless constructor so the designer-built controls exist before the
		/// identity is stored.
		/// </summary>
		public UCCrossfireLinks(DocumentContainerIdentity documentContainerId) : this()
		{
			this.documentContainerId = documentContainerId;
		}

		public void AddToTree(CrossfireLinkTreeItem treeItem)
		{
			if (treeItem == null)
			{
				throw new ArgumentNullException("treeItem");
			}

			tvCrossfireLinks.BeginUpdate();
			// Looks for an existing top-level node whose item header SpecialEquals the new one, so
			// adding the same source again rebuilds that node in place instead of adding a second
			// root.
			TreeNodeAdv headerNode = tvCrossfireLinks.Nodes.Cast<TreeNodeAdv>().Where(r => r.Tag != null).Where(r => r.Tag is CrossfireLinkTreeItem).FirstOrDefault(r => treeItem.MyHeader.SpecialEquals((r.Tag as CrossfireLinkTreeItem).MyHeader));
			if (headerNode == null)
			{
				headerNode = new TreeNodeAdv(treeItem.DisplayName);
				headerNode.Tag = treeItem;
				tvCrossfireLinks.Nodes.Add(headerNode);
			}
			else
			{
				// Drops the old children so the rebuild below holds only the new item's children;
				// the reused node keeps its original Tag and text.
				headerNode.Nodes.Clear();
			}
			RecursivelyBuildTree(headerNode, treeItem.MyChildren);
			// Expanding, selecting and scrolling happen between BeginUpdate and EndUpdate, so the
			// tree repaints once with the finished result.
			headerNode.ExpandAll();
			tvCrossfireLinks.Focus();
			tvCrossfireLinks.SelectedNode = headerNode;
			headerNode.BringIntoView();
			tvCrossfireLinks.EndUpdate();
		}

		/// <summary>
		/// Depth-first copy of the item hierarchy: each child gets a node tagged with its item,
		/// then its own children are added beneath it; a null list ends that branch.
		/// </summary>
		private void RecursivelyBuildTree(TreeNodeAdv parent, System.Collections.Generic.List<CrossfireLinkTreeItem> childrenItems)
		{
			if (childrenItems == null)
				return;

			foreach (CrossfireLinkTreeItem item in childrenItems)
			{
				var newAdv = new TreeNodeAdv(item.DisplayName);
				newAdv.Tag = item;
				parent.Nodes.Add(newAdv);
				RecursivelyBuildTree(newAdv, item.MyChildren);
			}
		}

		/// <summary>
		/// Right-click selects the node under the pointer so the menu's Opening and click handlers
		/// act on it; right-clicking empty space keeps the previous selection.
		/// </summary>
		private void tvCrossfireLinks_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				//Side effect of popup control causing the treeview to scroll. This records the current positions
				var tempHor = tvCrossfireLinks.HScrollBar.Value;

				TreeNodeAdv rightClickedNode = tvCrossfireLinks.GetNodeAtPoint(e.X, e.Y);
				if (rightClickedNode != null)
				{
					tvCrossfireLinks.SelectedNode = rightClickedNode;
				}

				//Restores the recorded position after selecting the node
				tvCrossfireLinks.HScrollBar.Value = tempHor;
			}
		}

		/// <summary>
		/// Cancelling every popup keeps the tree's built-in tooltip from showing.
		/// </summary>
		private void tvCrossfireLinks_ToolTip_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// Starts a drag only for a single node whose item is a cell-level Range, and only when the
		/// document selection is outside a table.
		/// </summary>
		private void tvCrossfireLinks_ItemDrag(object sender, ItemDragEventArgs e)
		{
			TreeNodeAdv[] nodes = e.Item as TreeNodeAdv[];
			if (nodes == null || nodes.Length != 1)
			{
				return;
			}

			TreeNodeAdv node = nodes[0];
			if (node == null || node.Tag == null)
			{
				return;
			}

			CrossfireLinkTreeItem nodeAsItem = node.Tag as CrossfireLinkTreeItem;
			if (nodeAsItem == null || nodeAsItem.MyType != CrossfireLinkTreeItem.NodeType.Range)
			{
				return;
			}

			if (!nodeAsItem.MyRangeInfo.IsCellLevel)
			{
				return;
			}

			IDesignTemplate template = DocumentData.MyDesignTemplate;
			if (template.CurrentSelectionInsideTable())
			{
				return;
			}

			// The link details go to the shared interaction manager before the drag begins; the
			// DataObject itself carries only a single space.
			ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.BeginDragDrop(new LinkItemInfo(nodeAsItem, documentContainerId), "Insert link");
			tvCrossfireLinks.DoDragDrop(new DataObject(" "), DragDropEffects.Copy);
		}

		private void tvCrossfireLinks_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None; //The user isn't thinking about copying the text in the control, they are dragging it into word.
		}

		private void tvCrossfireLinks_DragLeave(object sender, EventArgs e)
		{
			if (dropNode != null)
			{
				// The bounds are read before dropNode is cleared because the invalidate needs the
				// old node's rectangle.
				Rectangle nodeRect = dropNode.TextBounds;
				dropNode = null;
				tvCrossfireLinks.Invalidate(nodeRect); //Erases the highlight
			}
		}

		/// <summary>
		/// Recomputes both items each time the menu opens. Apply is enabled only for a selected
		/// Range item. It is then turned off again when the selection is inside a table, or when a
		/// detail tagging paragraph is showing and the range isn't cell-level. Refresh needs at
		/// least one node in the tree.
		/// </summary>
		private void cmsTVCrossfireLinks_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Starting disabled means no enabled state from an earlier opening survives when
			// nothing is selected.
			miApplyMarkupToSelection.Enabled = false;
			bool isCellLevel = false;

			IDesignTemplate template;
			if (this.tvCrossfireLinks.SelectedNode != null && this.tvCrossfireLinks.SelectedNode.Tag != null)
			{
				CrossfireLinkTreeItem treeItem = this.tvCrossfireLinks.SelectedNode.Tag as CrossfireLinkTreeItem;
				miApplyMarkupToSelection.Enabled = treeItem != null && treeItem.MyType == CrossfireLinkTreeItem.NodeType.Range;

				if (miApplyMarkupToSelection.Enabled)
				{
					// isCellLevel stays false unless Apply was enabled, so a non-Range selection
					// never counts as cell-level for the paragraph check below.
					isCellLevel = treeItem != null && treeItem.MyRangeInfo != null && treeItem.MyRangeInfo.IsCellLevel;
				}
			}
			miRefreshView.Enabled = (this.tvCrossfireLinks.Nodes.Count > 0);

			template = DocumentData.MyDesignTemplate;
			if (template.CurrentSelectionInsideTable())
			{
				miApplyMarkupToSelection.Enabled = false;
			}

			//If tagging a paragraph, you can only insert at cell levels since the paragraphs don't support tagging
			if (template.IsShowingDetailTaggingParagraph && !isCellLevel)
			{
				miApplyMarkupToSelection.Enabled = false;
			}
		}

		/// <summary>
		/// Walks from the selected node up to its Root item and asks the presenter to add that
		/// header again. On failure only the presenter's message is shown; on success a message
		/// names the source's object. With no selection, or no Root above it, nothing happens.
		/// </summary>
		private void miRefreshView_Click(object sender, EventArgs e)
		{
			CrossfireLinkTreeItem root = RecursivelyFindRoot(tvCrossfireLinks.SelectedNode);
			if (root != null)
			{
				string errorMessage;
				if (!MyPresenter.TryAddLink(root.MyHeader, out errorMessage))
				{
					ApplicationMessageBox.Show(errorMessage);
					return;
				}
				ApplicationMessageBox.Show(string.Format(Strings.LinkRefreshSuccessfulMessage, root.MyHeader.ObjectName));
			}
		}

		/// <summary>
		/// Applies the selected Range item. The root search starts at the parent, so the item must
		/// sit under a Root ancestor. In a detail tagging paragraph a cell-level range goes
		/// straight to the template; otherwise the presenter gets the root's header and password
		/// with no drag-drop path.
		/// </summary>
		private void miApplyMarkupToSelection_Click(object sender, EventArgs e)
		{
			if (tvCrossfireLinks.SelectedNode != null && tvCrossfireLinks.SelectedNode.Tag != null)
			{
				CrossfireLinkTreeItem actualNode = tvCrossfireLinks.SelectedNode.Tag as CrossfireLinkTreeItem;
				CrossfireLinkTreeItem root = RecursivelyFindRoot(tvCrossfireLinks.SelectedNode.Parent);
				if (root != null && actualNode != null && actualNode.MyType == CrossfireLinkTreeItem.NodeType.Range)
				{
					IDesignTemplate template = DocumentData.MyDesignTemplate;

					//Special case for detail tagging paragraph, the source of the link is actually a table, but we can only apply it as a cell
					if (template.IsShowingDetailTaggingParagraph && actualNode.MyRangeInfo.IsCellLevel)
					{
						template.ApplyCrossfireLinkTreeItem(actualNode);
						return;
					}

					//Normal case
					MyPresenter.ApplyRangeName(root.MyHeader, actualNode.MyRangeInfo, false, CrossfireLinkingDragDropPath.None, root.MyPassword, false); //Have the method handle finding the range names
				}
			}
		}

		/// <summary>
		/// Walks up the tree until a Root item is found. It returns null when a node or its Tag
		/// is null.
		/// </summary>
		private CrossfireLinkTreeItem RecursivelyFindRoot(TreeNodeAdv adv)
		{
			if (adv == null || adv.Tag == null)
			{
				return null;
			}

			CrossfireLinkTreeItem actualNode = adv.Tag as CrossfireLinkTreeItem;
			// A Root item ends the walk even at the starting node, so passing a root node returns
			// its own item.
			if (actualNode.MyType == CrossfireLinkTreeItem.NodeType.Root)
			{
				return actualNode;
			}

			// Recursion depth equals the node's depth in the tree, one call per ancestor.
			return RecursivelyFindRoot(adv.Parent);
		}

		/// <summary>
		/// Disposing the designer container also disposes the context menu, which was created with
		/// it, before the base control cleanup runs.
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
		/// Creates the menu and tree, wires every handler and docks the tree to fill the control;
		/// both constructors run this, so handlers are attached before any node is added.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.miApplyMarkupToSelection = new ToolStripMenuItem();
			this.miRefreshView = new ToolStripMenuItem();
			this.tvCrossfireLinks = new TreeViewAdv();
			this.cmsTVCrossfireLinks = new ContextMenuStrip(this.components);
			this.tvCrossfireLinks.SuspendLayout();
			this.cmsTVCrossfireLinks.SuspendLayout();
			this.SuspendLayout();
			// 
			// miApplyMarkupToSelection
			// 
			this.miApplyMarkupToSelection.Name = "miApplyMarkupToSelection";
			this.miApplyMarkupToSelection.Size = new Size(173, 22);
			this.miApplyMarkupToSelection.Text = "&Apply to Selection";
			this.miApplyMarkupToSelection.Click += new EventHandler(this.miApplyMarkupToSelection_Click);
			// 
			// miRefreshView
			// 
			this.miRefreshView.Name = "miRefreshView";
			this.miRefreshView.Size = new Size(173, 22);
			this.miRefreshView.Text = "&Refresh Source";
			this.miRefreshView.Click += new EventHandler(this.miRefreshView_Click);
			// 
			// tvCrossfireLinks
			// 
			this.tvCrossfireLinks.AllowDrop = true;
			this.tvCrossfireLinks.ContextMenuStrip = this.cmsTVCrossfireLinks;
			this.tvCrossfireLinks.Dock = DockStyle.Fill;
			this.tvCrossfireLinks.DragOnText = false;
			this.tvCrossfireLinks.HelpTextControl.BorderStyle = BorderStyle.FixedSingle;
			this.tvCrossfireLinks.HelpTextControl.Location = new Point(0, 0);
			this.tvCrossfireLinks.HelpTextControl.Name = "helpText";
			this.tvCrossfireLinks.HelpTextControl.Size = new Size(49, 15);
			this.tvCrossfireLinks.HelpTextControl.TabIndex = 0;
			this.tvCrossfireLinks.HelpTextControl.Text = "help text";
			this.tvCrossfireLinks.Indent = 8;
			this.tvCrossfireLinks.ItemHeight = 20;
			this.tvCrossfireLinks.Location = new Point(0, 0);
			this.tvCrossfireLinks.Name = "tvCrossfireLinks";
			this.tvCrossfireLinks.Size = new Size(150, 150);
			this.tvCrossfireLinks.TabIndex = 0;
			this.tvCrossfireLinks.Text = "tvCrossfireLinks";
			this.tvCrossfireLinks.ToolTipControl.BackColor = SystemColors.Info;
			this.tvCrossfireLinks.ToolTipControl.BorderStyle = BorderStyle.FixedSingle;
			this.tvCrossfireLinks.ToolTipControl.Location = new Point(0, 0);
			this.tvCrossfireLinks.ToolTipControl.Name = "toolTip";
			this.tvCrossfireLinks.ToolTipControl.Size = new Size(46, 16);
			this.tvCrossfireLinks.ToolTipControl.TabIndex = 1;
			this.tvCrossfireLinks.ToolTipControl.Text = "toolTip";
			this.tvCrossfireLinks.ToolTipControl.BeforePopup += new CancelEventHandler(this.tvCrossfireLinks_ToolTip_BeforePopup);
			this.tvCrossfireLinks.ItemDrag += new ItemDragEventHandler(this.tvCrossfireLinks_ItemDrag);
			this.tvCrossfireLinks.DragOver += new DragEventHandler(this.tvCrossfireLinks_DragOver);
			this.tvCrossfireLinks.DragLeave += new EventHandler(this.tvCrossfireLinks_DragLeave);
			this.tvCrossfireLinks.MouseDown += new MouseEventHandler(this.tvCrossfireLinks_MouseDown);
			// 
			// cmsTVCrossfireLinks
			// 
			this.cmsTVCrossfireLinks.Items.AddRange(new ToolStripItem[] {
				this.miApplyMarkupToSelection,
				this.miRefreshView});
			this.cmsTVCrossfireLinks.Name = "ctxMenuElements";
			this.cmsTVCrossfireLinks.Size = new Size(174, 70);
			this.cmsTVCrossfireLinks.Opening += new CancelEventHandler(this.cmsTVCrossfireLinks_Opening);
			// 
			// UCCrossfireLinks
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tvCrossfireLinks);
			this.Name = "UCCrossfireLinks";
			this.tvCrossfireLinks.ResumeLayout(false);
			this.cmsTVCrossfireLinks.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
