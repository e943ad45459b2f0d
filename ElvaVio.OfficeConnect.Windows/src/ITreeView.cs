namespace ElvaVio.OfficeConnect.Windows
{
	using System;
	using System.Security.Permissions;
	using System.Windows.Automation;
	using System.Windows.Forms;
	using ElvaVio.OfficeConnect.Common;

	/// <summary>
	/// Public interface that encapsulates the contract for a tree view control. All the core features are defined
	/// by this contract.
	/// </summary>
	/// <typeparam name="T">Type of tree node that the tree view contains.</typeparam>
	public interface ITreeView<T>
	{
		/// <summary>
		/// Expands the node and all its descendant nodes.
		/// </summary>
		/// <param name="topNode">Node which is expanded along with all its child nodes until the treeview
		/// is expanded till leaf nodes.</param>
		/// <param name="trackExpandedNodes">True if this node needs to be stored in the expanded nodes cache.
		/// This is useful if you call this method directly on any user action, and false when you expand the all the nodes due
		/// to internal or programmatic request.</param>
		void ExpandAllNodes(T topNode, bool trackExpandedNodes);

		/// <summary>
		/// Collapse the node and all its descendant nodes.
		/// </summary>
		/// <param name="topNode">Node which is collapsed along with all its child nodes until the treeview
		/// has no expanded node when going down the tree.</param>
		/// <param name="trackExpandedNodes">True if this node needs to be stored in the expanded nodes cache.
		/// This is useful if you call this method directly on any user action, and false when you collapse all the nodes due
		/// to internal or programmatic request.</param>
		void CollapseAllNodes(T topNode, bool trackExpandedNodes);

		/// <summary>
		/// Select all descendant nodes of the current node. This include child nodes, child of child nodes and so on.
		/// </summary>
		/// <param name="currentNode">Node whose child nodes are to be selected.</param>
		void SelectAllDescendants(T currentNode);

		/// <summary>
		/// Clear all descendants of the current node. This include child nodes, child of child nodes and so on.
		/// </summary>
		/// <param name="currentNode">Node whose child nodes are to be cleared.</param>
		void ClearAllDescendants(T currentNode);

		/// <summary>
		/// Select all child nodes of the current node. This include only first level child nodes.
		/// </summary>
		/// <param name="currentNode">Node whose child nodes are to be selected.</param>
		void SelectImmediateChildren(T currentNode);

		/// <summary>
		/// Clear all child nodes of the current node. This include only first level child nodes.
		/// </summary>
		/// <param name="currentNode">Node whose child nodes are to be deselected.</param>
		void ClearImmediateChildren(T currentNode);

		/// <summary>
		/// Select all the nodes that are currently present in the tree view.
		/// </summary>
		void SelectAllNodes();

		/// <summary>
		/// Clear all the selected nodes that are currently present in the tree view.
		/// </summary>
		void ClearAllNodes();

		/// <summary>
		/// Check is CRUD like actions are allowed on current node.
		/// </summary>
		/// <param name="currentNode">Node which will be check.</param>
		/// <returns>bool value.</returns>
		bool AreActionsAllowed(T currentNode);

		/// <summary>
		/// Check if node contains children node.
		/// </summary>
		/// <param name="currentNode">Node which will be check.</param>
		/// <returns>bool value.</returns>
		bool ContainsChildren(T currentNode);
	}
}
