namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Diagnostics;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Client class that provides access to Excel application from the data adapter.
    /// </summary>
    public class CellExplorerClient : ICellExplorerClient
    {
        /// <summary>
        /// Use the result to show the cell explorer.
        /// </summary>
        /// <param name="result">The final result from the adapter.</param>
        public void ShowCellExplorer(CellExplorerResult result)
        {
            // A null result is an error, while an unsuccessful result is ignored without any
            // message.
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            if (result.Success)
            {
                // The cell explorer opens in the default browser through the shell by starting the
                // URI.
                Process.Start(result.Uri.AbsoluteUri);
            }
        }
    }
}
