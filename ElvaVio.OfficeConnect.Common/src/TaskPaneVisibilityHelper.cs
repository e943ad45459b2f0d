using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Common
{
	/// <summary>
	/// Encapsulates logic associated with showing and hiding task panes based on the scope sheet being shown
	/// and the task pane that is currently active.
	/// </summary>
	public class TaskPaneVisibilityHelper
	{
		private SheetType initialSheetType;
		private readonly HashSet<SheetType> hideOnSheets;
		private readonly TaskPaneType currentAddInTaskPane;

		/// <summary>
		/// Creates a new instance of the visibility helper.
		/// </summary>
		/// <param name="initialSheetType">The sheet type of the sheet to which to care about switching.</param>
		/// <param name="currentAddInTaskPane">The task pane of the task pane we're checking for visibility.</param>
		/// <param name="hideOnSheets">The sheet types that cause the task pane to be hidden.</param>
		public TaskPaneVisibilityHelper(SheetType initialSheetType, TaskPaneType currentAddInTaskPane, params SheetType[] hideOnSheets)
		{
			this.initialSheetType = initialSheetType;
			this.currentAddInTaskPane = currentAddInTaskPane;
			// SheetType.None is added or removed on every call, so the set changes with the active
			// task pane.
			this.hideOnSheets = hideOnSheets != null ? new HashSet<SheetType>(hideOnSheets) : new HashSet<SheetType>();
		}

		/// <summary>
		/// This compares the previous sheet with the new one and returns the action to take. Each
		/// call records sheetType as the previous sheet for the next call.
		/// </summary>
		public VisibilityAction GetVisibilityAction(SheetType sheetType, TaskPaneType activeTaskPane, bool currentTaskPaneVisible)
		{
			var action = VisibilityAction.None;

			bool wasHiding = hideOnSheets.Contains(initialSheetType);

			// A blank sheet (None) hides this pane only when another add-in's pane is active.
			if (currentAddInTaskPane.Equals(activeTaskPane))
				hideOnSheets.Remove(SheetType.None);
			else
				hideOnSheets.Add(SheetType.None);

			bool shouldHide = hideOnSheets.Contains(sheetType);

			//*	* = hide			= set task pane visible is true
			//w	s	w	s	
			//F	F	=	=	We're not hiding now and we weren't hiding before.  If we're not visible, we need to be.
			//F	T	=	H	We're hiding now and we weren't hiding before.  If we're visible, we need to hide.
			//T	F	R	=	We're not hiding now and we were hiding before.  If we're not visible, we need to restore.
			//T	T	=	=	We're hiding now and we were hiding before.  If we're not visible, nothing to do, and if we are visible, should we hide?
			if (wasHiding)
			{
				if (!shouldHide)
				{
					action = VisibilityAction.Restore;
				}
				else if (currentTaskPaneVisible)
				{
					action = VisibilityAction.Hide;
				}
			}
			else if (shouldHide)
			{
				if (currentTaskPaneVisible)
				{
					action = VisibilityAction.Hide;
				}
			}
			else if (!currentTaskPaneVisible)
			{
				action = VisibilityAction.Restore;
			}

			// This is updated before returning, so calling twice with the same arguments can give
			// different actions.
			initialSheetType = sheetType;

			return action;
		}

		public bool CanChangeVisibility(SheetType sheetType, TaskPaneType activeTaskPane)
		{
			// A Reporting or Planning sheet belongs to the matching add-in. A blank sheet belongs
			// to whichever pane is active.
			switch (sheetType)
			{
				case SheetType.Reporting:
					return currentAddInTaskPane == TaskPaneType.Reporting;
				case SheetType.Planning:
					return currentAddInTaskPane == TaskPaneType.Planning;
				case SheetType.None:
					return currentAddInTaskPane == activeTaskPane;
			}

			return false;
		}
	}
}
