using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.Common;
using Microsoft.Office.Interop.Word;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Word
{
    /// <summary>
    /// Updates the Word Application in response to shared events.
    /// </summary>
    public class WordApplicationUpdater : ApplicationUpdater
    {
        /// <summary>
        /// Held for the updater's lifetime; every close and quit goes through this instance.
        /// </summary>
        readonly _Application application;

        public WordApplicationUpdater(_Application application)
            : base(new DialogClient())
        {
            this.application = application;
        }

        // This closes the documents, which is what we need to happen
        // before the App is closed.
        public override void BeforeClose(SimpleCancellationToken cancellationToken)
        {
            // Each Close can leave its document open when the user cancels the save prompt, so the
            // loop is not guaranteed to empty the collection; the count below is what decides.
            foreach (Document doc in application.Documents)
            {
                ((_Document)doc).Close();
            }

            // If the document is still open, then the user has opted to cancel
            // closing and keep the document open.
            if (application?.Documents?.Count > 0)
            {
                // A null token means the caller cannot stop the shutdown, so kept documents only
                // skip the cancel.
                cancellationToken?.Cancel();
            }
        }

        public override void CloseApplication()
        {
            application?.Quit();
        }
    }
}
