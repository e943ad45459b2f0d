namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Interface for the Ribbon, which is both static and runtime configurable.
    /// </summary>
    public interface IRibbonClient
    {
        /// <summary>
        /// Makes the ribbon query a control's state again.
        /// </summary>
        void InvalidateControl(string controlId);

        void InvalidateAllControls();
    }
}
