using System;

using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The log on / log off button. Logging on checks the release expiry and the licence
    /// agreement, then opens the session (which signs in through the data adapter). Logging off
    /// first asks LogOffStarted listeners, any of which may cancel it.
    /// </summary>
    public class LogOnViewModel : ILogOnViewModel
    {
        private readonly ApplicationSession applicationSession;
        private readonly IEulaCheckClient eulaCheckClient;
        private readonly IDialogClient dialogClient;
        private readonly ApplicationUpdater applicationUpdater;
        private bool isExecuting;

        public LogOnViewModel(ApplicationSession applicationSession, IEulaCheckClient eulaCheckClient, IDialogClient dialogClient, ApplicationUpdater applicationUpdater)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.eulaCheckClient = eulaCheckClient ?? throw new ArgumentNullException(nameof(eulaCheckClient));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            this.applicationUpdater = applicationUpdater ?? throw new ArgumentNullException(nameof(applicationUpdater));
        }

        public event EventHandler<LogOffStartedEventArgs> LogOffStarted = delegate { };

        /// <summary>
        /// False while a log on or log off is running.
        /// </summary>
        public bool IsEnabled => !this.isExecuting;

        public bool IsLoggedIn => this.applicationSession.IsLoggedIn;

        public void Execute()
        {
            // A call made while a log on or log off is still running does nothing.
            if (this.isExecuting)
            {
                return;
            }

            this.isExecuting = true;
            try
            {
                // The direction is decided by the session state at the time of the call.
                if (this.IsLoggedIn)
                {
                    this.LogOff();
                }
                else
                {
                    this.LogOn();
                }
            }
            finally
            {
                // The flag is cleared in finally, so an exception does not leave the button
                // disabled.
                this.isExecuting = false;
            }
        }

        private void LogOn()
        {
            // An expired release stops the log on before the licence agreement is checked.
            if (this.applicationUpdater.IsVersionExpired())
            {
                this.dialogClient.ShowMessage(Resources.ReleaseExpiredMessage);
                return;
            }

            if (!this.eulaCheckClient.IsEulaAccepted)
            {
                // Without an accepted agreement the session stays logged out, and no message is
                // shown here.
                return;
            }

            this.applicationSession.Initialize();
        }

        private void LogOff()
        {
            var args = new LogOffStartedEventArgs();
            // LogOffStarted starts with an empty handler, so it is never null. Cancel is read
            // after all handlers have run, so any one of them can stop the log off.
            this.LogOffStarted(this, args);
            if (args.Cancel)
            {
                return;
            }

            this.applicationSession.Close();
        }
    }
}
