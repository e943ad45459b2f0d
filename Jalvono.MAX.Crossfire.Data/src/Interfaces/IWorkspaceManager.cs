namespace Jalvono.MAX.Crossfire.Data.Interfaces
{
    /// <summary>
    /// Moves the settings of the old workspace file into the current settings store.
    /// </summary>
    public interface IWorkspaceManager
    {
        void CopySettings();

        void SetMyWorkspaceFileNamePrefix(string name);

        void DeleteSettings();
    }
}
