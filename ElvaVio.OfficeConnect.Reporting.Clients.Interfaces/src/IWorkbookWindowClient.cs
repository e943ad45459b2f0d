using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
	/// Describes a client that is able to map the window object of the platform
	/// to a workbook
	/// </summary>
	public interface IWorkbookWindowClient
    {
        /// <summary>
        /// Typed as object because the window comes from the platform; the ids map windows to
        /// workbooks.
        /// </summary>
        object ActiveWindow { get; }

        int ActiveWorkbookId { get; }

        IEnumerable<int> WorkbookIds { get; }
    }
}
