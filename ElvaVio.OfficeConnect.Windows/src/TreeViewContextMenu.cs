using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Context Menu for Tree Nodes
	/// </summary>
	public abstract class TreeViewContextMenu<T> : ContextMenuStrip
	{
		/// <summary>
		/// Tree View that is using this context menu
		/// </summary>
		public ITreeView<T> TreeView { get; private set; }

		/// <summary>
		/// Selected Tree Node
		/// </summary>
		protected T CurrentNode { get; private set; }

		/// <summary>
		/// Initializes the context menu
		/// </summary>
		protected TreeViewContextMenu(ITreeView<T> treeView)
		{
			// Stored as given; null is not checked.
			this.TreeView = treeView;
		}

		/// <summary>
		/// Creates tree view item contained in the context menu
		/// </summary>
		/// <returns>List of tree view items</returns>
		protected abstract IEnumerable<ToolStripItem> CreateTreeItems();

		/// <summary>
		/// Updates and shows the context menu
		/// </summary>
		public void Show(System.Drawing.Point location, T treeNode)
		{
			// Set before CreateTreeItems runs, so derived classes build their items for this node.
			this.CurrentNode = treeNode;
			this.Items.Clear();
			// Only ToolStripMenuItem entries count; separators or other items alone keep the menu
			// closed.
			this.Items.AddRange(this.CreateTreeItems().ToArray());
			// Show the context menu only if it holds at least one menu item for this node
			if (this.Items.OfType<ToolStripMenuItem>().Any())
			{
				base.Show(location);
			}
		}
	}
}
