/*
 * Shows a flat sequence of explorer items as a tree and moves the active design template to an
 * item's region when its node is chosen. The Hierarchy setter rebuilds the tree: AddChildNodes
 * nests items by matching each ParentKey to another item's Key, and each node keeps its item in
 * Tag. Both AfterSelect and a click on the already selected node go through SelectedNodeChanged.
 * With no items, a single placeholder node is shown instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Crossfire.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls.ReviewersGuide
{
    public class ExplorerControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Starts with the placeholder node so the tree is not blank before a hierarchy is set;
        /// MouseDown is wired in InitializeComponent and AfterSelect here.
        /// </summary>
        public ExplorerControl()
        {
            InitializeComponent();

            var root = new TreeNode(StringResourceUtility.GetString("Crossfire.Review.FilterControl.DefaultNode"));
            treeView1.Nodes.Add(root);

            treeView1.AfterSelect += treeView1_AfterSelect;
        }

        #endregion

        #region Public methods

        public void ClearFilterDefinition()
        {
            ClearExplorerItems();
        }

        public void SetReviewFilter(IEnumerable<IExplorerItem> explorerItems)
        {
            Hierarchy = explorerItems;
        }

        #endregion

        #region Public properties
        /// <summary>
        /// Write-only; each assignment throws away every existing node and rebuilds.
        /// </summary>
        public IEnumerable<IExplorerItem> Hierarchy
        {
            set
            {
                treeView1.Nodes.Clear();

                // The sequence is enumerated here and again for every level and item below, so it
                // must yield the same items on each pass.
                if (value == null || !value.Any())
                {
                    AddDefaultNode();
                    return;
                }

                var root = new TreeNode
                {
                    Text = "Document"
                };
                // The fixed "Document" root has no Tag, so selecting it navigates nowhere.
                treeView1.Nodes.Add(root);
                // A null parent key means the items whose parent is not in the sequence are taken at this level.
                AddChildNodes(root.Nodes, null, value);
                root.ExpandAll();
            }
        }

        public void ClearExplorerItems()
        {
            treeView1.Nodes.Clear();
            AddDefaultNode();
        }

        #endregion

        #region Private methods

        private void AddChildNodes(TreeNodeCollection treeNode, Guid? parentKey, IEnumerable<IExplorerItem> explorerItems)
        {
            // Top-level items are those whose ParentKey matches no Key in the sequence: A with no
            // parent and B with parent A give A at the top and B beneath it. Items in a parent
            // cycle all have their parent present, so none is top-level and the cycle never
            // appears.
            var collection = explorerItems.Where(x => !explorerItems.Any(p => p.Key == x.ParentKey));
            if (parentKey.HasValue)
            {
                // Below the top, only direct children of parentKey are taken; two items sharing
                // one Key each get the same children.
                collection = explorerItems.Where(x => x.ParentKey == parentKey);
            }

            if (!collection.Any())
            {
                return;
            }

            foreach (var item in collection)
            {
                // The node key is the item Key as text; the tooltip keeps the full label, and
                // GetAbbreviatedText returns the label unchanged.
                var node = treeNode.Add(item.Key.ToString(), GetAbbreviatedText(item.Label));

                node.ImageIndex = (int)item.ExplorerType;
                node.Tag = item;
                node.ToolTipText = item.Label;
                AddChildNodes(node.Nodes, item.Key, explorerItems);
            }
        }

        private string GetAbbreviatedText(string label)
        {
            return label;
        }

        private void SelectedNodeChanged(TreeNode item)
        {
            var explorerItem = item.Tag as IExplorerItem;
            // Placeholder and root nodes carry no item, and items without a RegionKey are ignored.
            if (explorerItem?.RegionKey == null)
            {
                return;
            }

            if (explorerItem.RegionKey.IsNoteblockRegion)
            {
                GoToNoteblockRegion(explorerItem.RegionKey);
            }
            else
            {
                GoToMyBlockRegion(explorerItem.RegionKey);
            }
        }

        private void GoToMyBlockRegion(IRegionKey regionKey)
        {
            // Start and end are the same cell, so this selects a single cell.
            var activateInfo = new RangeSelectionInfo(
                regionKey.MyCellAddress,
                regionKey.MyCellAddress,
                null);

            DocumentData.MyDesignTemplate.Activate(regionKey.SheetName, activateInfo);
        }

        private void GoToNoteblockRegion(IRegionKey regionKey)
        {
            // When MyBlockKey is not a DetailBlockKey, the as cast hands null to Activate.
            DocumentData.MyDesignTemplate.Activate(regionKey.SheetName, regionKey.MyBlockKey as DetailBlockKey);
        }

        private void AddDefaultNode()
        {
            var root = new TreeNode(StringResourceUtility.GetString("Crossfire.Review.FilterControl.DefaultNode"));
            treeView1.Nodes.Add(root);
        }

        #region Event handlers

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            SelectedNodeChanged(e.Node);
        }

        private void treeView1_MouseDown(object sender, MouseEventArgs e)
        {
            // Each right-click builds a new menu with Expand All and Collapse All and assigns it
            // to the tree; with no nodes nothing is built.
            if (e.Button == MouseButtons.Right)
            {
                if (treeView1.Nodes.Count <= 0)
                {
                    return;
                }

                treeView1.ContextMenu = new ContextMenu();

                var expandAll = new MenuItem("Expand All");
                expandAll.Click += (a, t) =>
                {
                    treeView1.ExpandAll();
                };

                var collapseAll = new MenuItem("Collapse All");
                collapseAll.Click += (a, x) =>
                {
                    treeView1.CollapseAll();
                };

                treeView1.ContextMenu.MenuItems.Add(expandAll);
                treeView1.ContextMenu.MenuItems.Add(collapseAll);

            }
            else
            {
                // AfterSelect does not fire for a click on the node that is already selected, so
                // this re-runs navigation for it; a click on another node is left to AfterSelect,
                // which avoids navigating twice.
                var node = treeView1.GetNodeAt(e.Location);
                if (node != null && treeView1.SelectedNode == node)
                {
                    SelectedNodeChanged(node);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            components = new System.ComponentModel.Container();
            treeView1 = new SpecialTreeView();
            imageList1 = new ImageList(components);
            SuspendLayout();
            // 
            // treeView1
            // 
            treeView1.Dock = DockStyle.Fill;
            treeView1.BorderStyle = BorderStyle.Fixed3D;
            treeView1.HideSelection = false;
            treeView1.HotTracking = true;
            treeView1.Location = new Point(0, 0);
            treeView1.Name = "treeView1";
            treeView1.ShowNodeToolTips = true;
            treeView1.HideSelection = false;
            treeView1.Size = new Size(386, 444);
            treeView1.TabIndex = 0;
            treeView1.DrawMode = TreeViewDrawMode.OwnerDrawText;
            treeView1.MouseDown += new MouseEventHandler(treeView1_MouseDown);
            // 
            // imageList1
            // 
            imageList1.ColorDepth = ColorDepth.Depth8Bit;
            imageList1.ImageSize = new Size(16, 16);
            imageList1.TransparentColor = Color.Transparent;
            // 
            // ExplorerControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(treeView1);
            Name = "ExplorerControl";
            Size = new Size(386, 444);
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

        private IContainer components;
        protected SpecialTreeView treeView1;
        private ImageList imageList1;
    }
}
