using Jalvono.MAX.Crossfire.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
    /// <summary>
    /// The designer's undo manager: the commands that can be undone and redone, each a BriterelCmd. Opening a
    /// folio clears both stacks, so undo cannot reach back into the previous document.
    /// </summary>
    public sealed class CommandMgr
    {
        private readonly BriterelStack undoStack = new BriterelStack();
        private readonly BriterelStack redoStack = new BriterelStack();

        private CommandMgr()
        {
        }

        public static CommandMgr TheMgr { get; } = new CommandMgr(); // singleton

        /// <summary>
        /// Drops every command that could be undone or redone.
        /// </summary>
        public void Clear()
        {
            undoStack.Clear();
            redoStack.Clear();
        }
    }
}
