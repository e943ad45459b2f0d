using System;
using System.Drawing;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Combines a tree with the combo box, attempts to maintain keyboard functionality
	/// similar to a combo box.
	/// </summary>
	public class ComboTree : ComboBox
	{
		private ToolStripControlHost treeViewHost;
		private ToolStripDropDown dropDown;
		private bool dropDownVisible;
		/// <summary>
		/// Active while the code itself changes the tree selection, so TreeOnAfterSelect does not
		/// treat that change as the user's choice and close the drop-down.
		/// </summary>
		private readonly Suppression selectionSuppression = new();

		// Taken from winuser.h
		private const int WM_REFLECT = 0x2000,
			WM_COMMAND = 0x0111,
			CBN_DROPDOWN = 7;

		/// <summary>
		/// Gets or Sets whether the drop down holding the tree is shown.
		/// </summary>
		private bool IsDroppedDown
		{
			get => this.dropDownVisible;
			set
			{
				this.dropDownVisible = value;
				// The native combo list is closed on every state change, so only the tree
				// drop-down is ever shown.
				this.AsyncHideComboBoxDropDown();
				if (value)
				{
					this.ShowDropDown();
				}
				else
				{
					this.HideDropDown();
				}
			}
		}

		/// <summary>
		/// Gets or Sets whether the TreeView closes when a node is selected
		/// </summary>
		/// <value><c>true</c> if [close tree on select]; otherwise, <c>false</c>.</value>
		public bool CloseTreeOnSelect { get; set; } = true;

		private ToolStripDropDownDirection DropDownDirection
		{
			get
			{
				var workingArea = Screen.FromControl(this).WorkingArea;
				var point = this.PointToScreen(Point.Empty);
				// Example: a working area 1040 high with the control at Y 900 and height 21 leaves
				// 119 pixels below.
				int distanceFromBottom = workingArea.Height - point.Y - this.Height;
				// Opens below only when the drop-down is strictly shorter than that space;
				// otherwise it opens above.
				return this.dropDown.Height < distanceFromBottom
					? ToolStripDropDownDirection.BelowRight
					: ToolStripDropDownDirection.AboveRight;
			}
		}

		/// <summary>
		/// Gets the TreeView that is showing as the control
		/// </summary>
		public TreeView TreeView { get; private set; }

		/// <summary>
		/// Gets or Sets the selected node in the TreeView
		/// </summary>
		/// <value>The selected node.</value>
		public TreeNode SelectedNode
		{
			get => this.TreeView?.SelectedNode;
			set
			{
				if (this.TreeView != null)
				{
					this.TreeView.SelectedNode = value;
					///Setting the text here instead of setting ComboBox's in order to help out
					///people who have other controls set to the drop down.
					this.Text = value?.Text;
				}
			}
		}

		/// <summary>
		/// Creates a new instance and assigns/sets the tree's properties
		/// </summary>
		public ComboTree()
		{
			// The tree must exist before the host wraps it, and the host before the drop-down adds
			// it. Dispose removes both handlers subscribed here.
			this.TreeView = GeneralUtility.SafeDisposableExecute(
				tree =>
				{
					tree.BorderStyle = BorderStyle.None;
					tree.AutoSize = true;
					tree.Dock = DockStyle.Fill;
					tree.TreeInteractionEnded += this.TreeOnTreeInteractionEnded;
					tree.AfterSelect += this.TreeOnAfterSelect;
				},
				() => new CustomTreeView(this));
			this.treeViewHost = GeneralUtility.SafeDisposableExecute(
				treeHost =>
				{
					treeHost.Dock = DockStyle.Fill;
					treeHost.Margin = Padding.Empty;
					treeHost.Padding = Padding.Empty;
					treeHost.AutoSize = true;
				},
				() => new ToolStripControlHost(this.TreeView));
			this.dropDown = GeneralUtility.SafeDisposableExecute<ToolStripDropDown>(
				d =>
				{
					d.AutoSize = true;
					d.Margin = Padding.Empty;
					d.Items.Add(this.treeViewHost);
					// A click on the combo itself is left to the toggle in WndProc; closing here too
					// would have that toggle open the tree again.
					d.Closing += (sender, e) => e.Cancel = e.CloseReason == ToolStripDropDownCloseReason.AppClicked
						&& this.ClientRectangle.Contains(this.PointToClient(Cursor.Position));
				});
		}

		private void TreeOnAfterSelect(object sender, TreeViewEventArgs e)
		{
			// Selection changes made while suppressed, or with CloseTreeOnSelect off, leave the
			// text and the drop-down as they are.
			if (this.selectionSuppression.IsSuppressed || !this.CloseTreeOnSelect)
			{
				return;
			}
			/*Setting the text here instead of setting ComboBox's in order to help out
			  people who have other controls set to the drop down. */
			this.Text = this.TreeView.SelectedNode.Text;
			this.IsDroppedDown = false;
		}

		private void TreeOnTreeInteractionEnded(object sender, EventArgs e)
		{
			// Raised by Tab, Escape and F4 in the tree.
			this.IsDroppedDown = false;
		}

		/// <summary>
		/// Shows the ToolStripDropDown that contains the TreeView,
		/// determines the direction, and selects the treenode
		/// </summary>
		private void ShowDropDown()
		{
			if (this.dropDown == null)
			{
				return;
			}
			if (!this.dropDown.Visible)
			{
				// Sized first, because DropDownDirection reads dropDown.Height.
				SetDropDownSize();
				var direction = this.DropDownDirection;
				var point = this.PointToScreen(Point.Empty);
				if (direction == ToolStripDropDownDirection.BelowRight)
				{
					// Below: the drop-down starts at the control's bottom edge. Above: the point
					// stays at the top-left corner.
					point.Y += this.Height;
				}
				try
				{
					selectionSuppression.Suppress();
					/*It is important to call "show" here because when
                      it's called in the custom events, it doesn't position correctly.
                      The docs for show say it should always position the drop down
                      in the optimal position, which would be below (in this case) and
                      flip if needed. Also, this keeps the event handlers cleaner*/
					this.dropDown.Show(point, direction);
				}
				finally
				{
					selectionSuppression.Resume();
				}
			}
			// Runs even when the drop-down is already visible, to move focus back to the tree and
			// re-apply the selection.
			this.SetSelectedTreeNode(this.TreeView.SelectedNode);
		}

		/// <summary>
		/// Hides the drop down that holds the TreeView
		/// </summary>
		private void HideDropDown()
		{
			if (this.dropDown.Visible)
			{
				this.dropDown.Close();
			}
		}

		/// <summary>
		/// Sets the Selected Tree View Node
		/// </summary>
		/// <param name="node">Node.</param>
		private void SetSelectedTreeNode(TreeNode node)
		{
			try
			{
				selectionSuppression.Suppress();
				this.TreeView.Focus();
				this.TreeView.SelectedNode = node;
			}
			finally
			{
				selectionSuppression.Resume();
			}
		}

		/// <summary>
		/// Closes the combo box's own drop down while keeping its text
		/// </summary>
		private void AsyncHideComboBoxDropDown()
		{
			Action asyncAction = () =>
			{
				var text = this.Text;
				// Closing the native list can change the text, so the text is saved and restored.
				this.DroppedDown = false;
				this.Text = text;
			};
			///Using BeginInvoke instead of Invoke, copies the texts selection and has the
			///caret appear at the begining.
			this.BeginInvoke(asyncAction);
		}

		/// <summary>
		/// Sets a min and max size for the drop down to help with
		/// the vertical scrollbar auto hide
		/// </summary>
		private void SetDropDownSize()
		{
			// Only top-level nodes are counted, capped at MaxDropDownItems. Example: 3 nodes with
			// ItemHeight 16 give 96; no nodes gives 16. The width is pinned to the combo width.
			int itemCount = Math.Min(this.TreeView.Nodes.Count, this.MaxDropDownItems);
			int heightPerItem = TreeView.ItemHeight;
			int height = Math.Max(itemCount * heightPerItem * 2, heightPerItem);
			dropDown.MinimumSize = new Size(this.Width, height);
			dropDown.MaximumSize = new Size(this.Width, height);
			TreeView.MinimumSize = new Size(this.Width, height);
			TreeView.MaximumSize = new Size(this.Width, height);
		}

		/// <summary>
		/// Upper 16 bits. For WM_COMMAND, WParam carries the notification code there.
		/// </summary>
		private static int HIWORD(int n) => (n >> 16) & 0xffff;

		#region Overrides
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_REFLECT + WM_COMMAND && HIWORD((int)m.WParam) ==
				CBN_DROPDOWN)
			{
				// Each CBN_DROPDOWN toggles the tree, and base handling is skipped for this
				// notification.
				this.IsDroppedDown = !(this.dropDown?.Visible ?? false);
				return;
			}
			base.WndProc(ref m);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e != null && !e.Alt)
			{
				var key = e.KeyCode;
				// Right or Down without Alt opens the tree; Alt+Down falls through to the base
				// handling.
				if (key is Keys.Right or Keys.Down)
				{
					this.IsDroppedDown = true;
					e.Handled = true;
				}
			}
			base.OnKeyDown(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (e != null)
			{
				// Every typed character is swallowed, so the text changes only by picking a node.
				e.Handled = true;
			}
			else
			{
				base.OnKeyPress(e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.TreeView != null)
				{
					// The cast holds because the private setter only ever receives the
					// CustomTreeView created in the constructor.
					var tree = (CustomTreeView)this.TreeView;
					tree.TreeInteractionEnded -= this.TreeOnTreeInteractionEnded;
					this.TreeView.AfterSelect -= this.TreeOnAfterSelect;
					this.TreeView.Dispose();
					this.TreeView = null;
				}
				// Fields are nulled after disposal, so a second Dispose skips them.
				if (this.treeViewHost != null)
				{
					this.treeViewHost.Dispose();
					this.treeViewHost = null;
				}
				if (this.dropDown != null)
				{
					this.dropDown.Dispose();
					this.dropDown = null;
				}
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
