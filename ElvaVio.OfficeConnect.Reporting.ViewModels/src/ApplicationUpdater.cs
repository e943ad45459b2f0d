using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;
using System.Configuration;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Common behaviors for application update functionality.
    /// </summary>
    /// <remarks>
    /// This abstract class exists to contain all the reusable aspects of the update functionality that is tied to the ribbon view model.
    /// Any other view model or client may need to perform the same updates, so this class should contain all code that is not specific to the ribbon.
    /// The intent is that when the ribbon creates an instance, it defines any product-specific differences between this version of Office Connect and others.
    /// </remarks>
    public abstract class ApplicationUpdater : IUpdateClient
    {
        /// <summary>
        /// Property key that is stored in the application configuration to specify when a trial has expired.  
        /// The specified value will be handled as a DateTime value representing the UTC time that the trial expires.
        /// </summary>
        private const string ExpirationDatePropertyName = "ExpirationDate";
        
        private readonly IDialogClient dialogClient;

        /// <summary>
        /// This defaults to true. Subclasses can override it to suppress the relaunch after
        /// installing.
        /// </summary>
        virtual protected bool RestartApplication { get; set; } = true;

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="dialogClient">Client to use when displaying user messages.</param>
        protected ApplicationUpdater(IDialogClient dialogClient)
        {
            // The dialog client is required because every error, up-to-date and yes/no prompt goes
            // through it.
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
        }

        public abstract void CloseApplication();

        /// <inheritdoc />
        public string ApplicationName => ProductInfo.ProductNameShort;

        /// <inheritdoc />
        public virtual string CustomUpdateMessageSegment => null;

        /// <inheritdoc />
        public bool IsMachineInstallation => ConfigurationInfo.Instance.IsMachineInstallation;

        /// <inheritdoc />
        public virtual int? UpdateCheckInterval
        {
            get
            {
                var interval = ApplicationRegistry.GetIntValue(ApplicationRegistry.Entry.UpdateCheckInterval, -1);
                // The -1 default is the value used when no interval is stored. Any negative stored
                // value is also reported as null rather than as an interval, and zero is passed
                // through unchanged.
                if (interval < 0)
                    return null;
                return interval;
            }
        }

        /// <inheritdoc />
        public Uri UpdateLocation => ConfigurationInfo.Instance.ProductUpdateUrl;

        /// <inheritdoc />
        public virtual void BeforeClose(ElvaVio.Common.SimpleCancellationToken cancellationToken) { }

        /// <inheritdoc />
        public void ClearUpdateData() => ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.UpdateCheckInfo);

        /// <inheritdoc />
        public byte[] GetUpdateData() => ApplicationRegistry.GetBinaryValue(ApplicationRegistry.Entry.UpdateCheckInfo);

        /// <inheritdoc />
        public void SaveUpdateData(byte[] data) => ApplicationRegistry.SetBinaryValue(ApplicationRegistry.Entry.UpdateCheckInfo, data);

        /// <summary>
        /// Invokes product update functionality.
        /// </summary>
        /// <param name="forceUpdateCheck">If true, queries the update server for the latest application information.</param>
        /// <returns>A <see cref="UpdateResult"/> value that indicates how the update request should proceed in the calling application.</returns>
        public virtual UpdateResult Update(bool forceUpdateCheck)
        {
            // A new ProductUpdater is created on each call, with this instance supplying the
            // registry data, location and dialogs it works with.
            var updater = new Windows.ProductUpdater(this);
            var result = updater.CheckForDetailedUpdate(forceUpdateCheck);

            if (result.IsUpdateAvailable)
            {
                // The path of the running executable is passed so the installer can start the host
                // again after updating. When RestartApplication is false, null is passed and no
                // relaunch path is supplied.
                string restartArgument = RestartApplication ? Process.GetCurrentProcess().MainModule.FileName : null;
                var action = updater.TryInstallUpdate(restartArgument, null);

                // Once a download has started, the caller gets IsUpdating and should expect the
                // process to close. The error and up-to-date branches are not reached in this
                // case.
                if (action == Windows.ProductUpdateResult.DownloadingUpdate)
                    return UpdateResult.IsUpdating;

                // An optional update that is skipped or cancelled falls through to None. Only a
                // mandatory one reports SkippedMandatoryInstall, so the caller can refuse to
                // continue.
                if (result.IsMandatory && action == Windows.ProductUpdateResult.DownloadSkippedOrCancelled)
                    return UpdateResult.SkippedMandatoryInstall;
            }
            else if (result.IsErrorResult)
            {
                // The error is shown before deciding whether it is critical. The user always sees
                // the message, even when the result is just None and the updater stays usable.
                dialogClient.ShowError(result.ErrorMessage);

                // For a "critical" error, we stop trying to use this function entirely (the caller will decide what else to do, like prevent Office Connect from loading).  
                // For other errors, the calling application can continue to try to use the updater as needed.
                if (result.UpdateCheckResult == Windows.ProductUpdateCheckResult.ErrorWebException) // *might* be transient but most likely it's network related, so that might be "critical" in some scenario
                    return UpdateResult.IsCriticalError;
            }
            else
            {
                // if this check was triggered by scheduling, we can safely just quit without showing anything as the update won't be available until it's explicitly checked manually
                if (!forceUpdateCheck && result.UpdateCheckResult == Windows.ProductUpdateCheckResult.ScheduledNewUpdateCheckUnnecessary)
                    return UpdateResult.Skipped;

                // if user manually checked and everything appears to be up to date, let them know explicitly so they don't think something is wrong
                if (forceUpdateCheck)
                    dialogClient.ShowMessage(Properties.Resources.ApplicationUpdaterNoUpdateAvailable);
            }

            // This is also reached after a non-critical error and after an available update that
            // was neither downloaded nor a skipped mandatory install.
            return UpdateResult.None;
        }

        /// <summary>
        /// Checks if the current application version is over its expiration date (if any).
        /// </summary>
        /// <returns><c>true</c> is the version relates to an evaluation and the current date has past the expiration date.</returns>
        public virtual bool IsVersionExpired()
        {
            // official components do not use evaluations (only internal builds do) and mobile version does not use local updating, so don't even bother checking
            if (ConfigurationInfo.Instance.BuildVariant == BuildVariant.Mobile)
                return false;

            var expirationConfig = ConfigurationManager.AppSettings[ExpirationDatePropertyName];
            // AppSettings returns null when the key is absent, so no key, an empty value or an
            // unparsable value all count as not expired. A value with no zone marker parses as
            // Unspecified, and ToLocalTime then treats it as UTC. So "2030-01-01 00:00" expires at
            // midnight UTC, which is 19:00 local time on the evening before in a UTC-5 zone.
            return
                !string.IsNullOrEmpty(expirationConfig)
                && DateTime.TryParse(expirationConfig, out var result)
                && result.ToLocalTime() < DateTime.Now;
        }

        /// <summary>
        /// Displays a message to the user.
        /// </summary>
        /// <param name="message">The message to display.</param>
        public virtual void DisplayMessage(string message) => dialogClient.ShowMessage(message);

        /// <summary>
        /// Displays a yes/no dialog asking a message to the user.
        /// </summary>
        /// <param name="message">The message to display.</param>
        public virtual bool DisplayYesNoMessage(string message) => dialogClient.GetYesNoInput(message);
    }
}
