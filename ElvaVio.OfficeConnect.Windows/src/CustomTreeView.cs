using System;
using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Custom tree view that allows for changed behavior
	/// </summary>
	class CustomTreeView : TreeView
	{
		private readonly Control parent;
		private Keys lastKeyPressed;

		/// <summary>
		/// Initialize custom tree view
		/// </summary>
		/// <param name="parent">Parent of the control</param>
		public CustomTreeView(Control parent)
		{
			this.parent = parent;
			// With the Selectable style cleared, the tree is left out of the form's tab order.
			this.SetStyle(ControlStyles.Selectable, false);
		}

		/// <summary>
		/// The tree finished interacting with the user
		/// </summary>
		public event EventHandler TreeInteractionEnded;

		/// <summary>
		/// Fires the tree interaction ended event
		/// </summary>
		private void OnTreeInteractionEnded()
		{
			this.TreeInteractionEnded?.Invoke(this, new EventArgs());
		}

		/// <summary>
		///  Trigger events base on key pressed
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e is null)
			{
				return;
			}
			// Recorded before the switch so OnAfterSelect can tell arrow-key movement from other
			// keyboard selection.
			this.lastKeyPressed = e.KeyCode;
			switch (e.KeyCode)
			{
				case Keys.Tab:
					// Send tab message to parent for focus change
					this.OnTreeInteractionEnded();
					// Posted rather than sent, so the parent handles the Tab after this handler
					// returns and the drop-down is closing.
					NativeMethods.PostMessage(
						this.parent.Handle,
						NativeMethods.WM_KEYDOWN,
						(IntPtr)(int)e.KeyCode,
						(IntPtr)(int)e.KeyData);
					break;
				case Keys.Return:
					// Allow the "before select" event to fire
					var args = new TreeViewCancelEventArgs(this.SelectedNode, false, TreeViewAction.ByKeyboard);
					// Enter raises BeforeSelect and AfterSelect by hand for the current node,
					// which may be null. A cancelled BeforeSelect skips AfterSelect.
					this.OnBeforeSelect(args);
					// On enter perform same action as on after select because the select event is
					// only fired when the selected note actually changes and the node has already
					// changed
					if (!args.Cancel)
					{
						this.OnAfterSelect(new TreeViewEventArgs(this.SelectedNode, TreeViewAction.ByKeyboard));
					}
					break;
				case Keys.Escape:
				// Escape and F4 only end the interaction; they never reach the base handler.
				case Keys.F4:
					// Close the tree view
					this.OnTreeInteractionEnded();
					break;
				default:
					// Allow for normal behavior of tree view
					base.OnKeyDown(e);
					break;
			}
		}

		/// <summary>
		/// Fire after select event
		/// </summary>
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			// If selected by keyboard and the key pressed is up or down then the user is moving
			// selection through the tree view and should not be selecting a value until they either
			// click on a node or press the enter key
			if (e?.Action == TreeViewAction.ByKeyboard)
			{
				// Arrow moves are not reported, so ComboTree keeps the drop-down open until Enter
				// or a click. Other keyboard selection changes are still reported.
				if (this.lastKeyPressed == Keys.Up || this.lastKeyPressed == Keys.Down)
				{
					return;
				}
			}
			base.OnAfterSelect(e);
		}

		/// <summary>
		/// Pass focus when the Tab key is pressed
		/// </summary>
		/// <param name="msg">Windows message</param>
		/// <returns>
		/// <b>true</b> if the message was processed, otherwise <b>false</b>
		/// </returns>
		public override bool PreProcessMessage(ref Message msg)
		{
			// This message occurs whenever a key is pressed down, providing a chance to handle the
			// key before the control with focus accepts it as input
			if (msg.Msg == NativeMethods.WM_KEYDOWN)
			{
				// Returning true marks the key as handled before the focused control receives it.
				switch ((int)msg.WParam)
				{
					// Pass focus to the next control on the parent form when the 'Tab' key is
					// pressed
					case (int)Keys.Tab:
						this.OnTreeInteractionEnded();
						// Send the message to parent
						NativeMethods.PostMessage(this.parent.Handle, NativeMethods.WM_KEYDOWN, msg.WParam, msg.LParam);
						return true;
					// Close the tree view when the Esc key is pressed
					case (int)Keys.Escape:
						this.OnTreeInteractionEnded();
						return true;
					default:
						return base.PreProcessMessage(ref msg);
				}
			}
			return base.PreProcessMessage(ref msg);
		}
	}
}
