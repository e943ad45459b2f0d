/*
 * Checks a configured location for an update description and, when an update applies, asks the
 * user and launches a separate updater process. A check is throttled by the stored check data and
 * loads updateInfo.xml under the location over HTTP(S) or the file system. It then records either
 * success or the date failures began, and error messages escalate as failures age.
 * TryInstallUpdate uses the definition and detail cached by the last successful check, running a
 * check itself if none exists. It records the user's choice, and on install it copies the updater
 * to a temp folder, starts it and closes the host application.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows.ProductUpdate;
using ElvaVio.OfficeConnect.Windows.UpdateLauncher;

namespace ElvaVio.OfficeConnect.Windows
{
	public class ProductUpdater
	{
		static readonly string[] expectedUrlHostDomains = new string[] { "weltebex.com", "elvavio.com" };
		readonly IUpdateClient updateClient;
		/// <summary>
		/// Given a trailing slash by the first full check, then used to resolve both the info file
		/// and the package URLs.
		/// </summary>
		Uri updateLocation;
		ProductUpdateDefinition updateDefinition;
		DetailedUpdateInfo updateDetail;
		UpdateCheckInfo checkData;

		public ProductUpdater(IUpdateClient updateClient)
		{
			if (updateClient == null)
			{
				throw new ArgumentNullException(nameof(updateClient));
			}

			this.updateClient = updateClient;
			this.updateLocation = updateClient.UpdateLocation;
			this.checkData = GetCheckData();
		}

		public bool CheckForUpdate()
		{
			return CheckForDetailedUpdate().IsUpdateAvailable;
		}

		public DetailedUpdateInfo CheckForDetailedUpdate()
		{
			return CheckForDetailedUpdate(false);
		}

		public DetailedUpdateInfo CheckForDetailedUpdate(bool forceCheck)
		{
			Logger.WriteVerbose("Checking for product update...");

			// The interval is in hours from the client, and falls back to one day when missing or
			// negative. For example, with 6 and a last check at 08:00, calls skip until 14:00
			// unless forced or the previous check failed.
			var checkInterval = !this.updateClient.UpdateCheckInterval.HasValue || this.updateClient.UpdateCheckInterval.Value < 0 ? TimeSpan.FromDays(1) : TimeSpan.FromHours(this.updateClient.UpdateCheckInterval.Value);
			// A failure date later than MinValue means the last attempt failed, which bypasses the
			// throttle so the next call retries.
			var previousCheckFailed = this.checkData.FailedCheckDate > DateTime.MinValue;
			if (!forceCheck && !previousCheckFailed && DateTime.Now < (this.checkData.LastCheckDate + checkInterval))
			{
				return DetailedUpdateInfo.UpdateCheckSkipped;
			}

			// The location names a folder: the info file and, later, the packages are resolved inside it.
			if (!this.updateLocation.AbsolutePath.EndsWith("/", StringComparison.Ordinal))
			{
				var baseUriBuilder = new UriBuilder(this.updateLocation);
				baseUriBuilder.Path += "/";
				this.updateLocation = baseUriBuilder.Uri;
			}

			var infoFileUri = new Uri(this.updateLocation, new Uri("updateInfo.xml", UriKind.Relative));

			ProductUpdateDefinition updateDefinition = null;
			if (infoFileUri.Scheme == Uri.UriSchemeHttp || infoFileUri.Scheme == Uri.UriSchemeHttps)
			{
				// The host is checked before any request is made. A mismatch returns a critical
				// error without touching the stored check data.
				if (!ValidateHttpUri(infoFileUri))
				{
					var result = DetailedUpdateInfo.CriticalError;
					result.ErrorMessage = Strings.UpdateUrlHostNameInvalid;
					Logger.WriteError("The update URL's host name doesn't contain any expected domain names. Update URL: {0}", this.updateLocation);

					return result;
				}

				try
				{
					var request = (HttpWebRequest)WebRequest.Create(infoFileUri);

					request.Method = "GET";

					using (var response = request.GetResponse())
					using (var responseStream = response.GetResponseStream())
					{
						updateDefinition = ProductUpdateDefinition.Create(responseStream);
					}
				}
				catch (WebException ex)
				{
					// Network and format errors go through the shared handler, which records when
					// the failure streak began.
					return this.HandleOpenUpdateInfoException(previousCheckFailed, infoFileUri, ex);
				}
				catch (XmlFormatException ex)
				{
					return this.HandleOpenUpdateInfoException(previousCheckFailed, infoFileUri, ex);
				}
			}
			else if (infoFileUri.Scheme == Uri.UriSchemeFile)
			{
				try
				{
					// For file URIs only a missing file is handled here; other IO errors reach the
					// caller.
					using (var stream = File.OpenRead(infoFileUri.LocalPath))
					{
						updateDefinition = ProductUpdateDefinition.Create(stream);
					}
				}
				catch (FileNotFoundException ex)
				{
					return this.HandleOpenUpdateInfoException(previousCheckFailed, infoFileUri, ex);
				}
			}
			else
			{
				var result = DetailedUpdateInfo.CriticalError;
				result.ErrorMessage = Strings.UpdateUrlSchemeInvalid;
				Logger.WriteError("Unexpected URI scheme '{0}' for update URL.", infoFileUri.Scheme);

				return result;
			}

			// Create returns null when it rejects the document. This path reports an error but
			// saves nothing, so the stored dates stay as they were.
			if (updateDefinition == null)
			{
				var result = DetailedUpdateInfo.Error;
				result.ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.UpdateErrorUpdateDefinitionNotValid, this.updateClient.ApplicationName);

				return result;
			}

			// Success clears any failure streak and restarts the interval from now. The detail is
			// then built from the refreshed check data.
			this.checkData.LastCheckDate = DateTime.Now;
			this.checkData.FailedCheckDate = DateTime.MinValue;
			this.updateClient.SaveUpdateData(this.checkData.ToByteArray());

			this.updateDefinition = updateDefinition;
			this.updateDetail = new DetailedUpdateInfo(updateDefinition, this.checkData, this.updateClient.IsMachineInstallation);

			return this.updateDetail;
		}

		/// <summary>
		/// Only the first failure in a streak stamps and saves FailedCheckDate. Later failures keep
		/// that original date, and the message escalates from it.
		/// </summary>
		DetailedUpdateInfo HandleOpenUpdateInfoException(bool previousCheckFailed, Uri infoFileUri, Exception ex)
		{
			Logger.LogException(ex);

			if (!previousCheckFailed)
			{
				this.checkData.FailedCheckDate = DateTime.Now;
				this.updateClient.SaveUpdateData(this.checkData.ToByteArray());
			}

			var result = GetErrorResult(this.checkData.FailedCheckDate, infoFileUri, this.updateClient.ApplicationName);

			Logger.WriteError(result.ErrorMessage);

			return result;
		}

		/// <summary>
		/// Picks the message by how long failures have lasted. If the first failure was on day D,
		/// day D gets the first-day text, D+1 to D+9 get the subsequent text with deadline D+10,
		/// and from D+10 on the final text comes as a critical error.
		/// </summary>
		static DetailedUpdateInfo GetErrorResult(DateTime failedCheckDate, Uri updateUri, string applicationName)
		{
			if (failedCheckDate == DateTime.MinValue)
			{
				return DetailedUpdateInfo.Error;
			}

			string message = null;
			// Keeps only the scheme and host, so the message points at the site root rather than
			// the info file.
			var siteUri = new UriBuilder(updateUri.Scheme, updateUri.Host).Uri;
			var isCritical = false;

			if (failedCheckDate.Date == DateTime.Today)
			{
				message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateCheckErrorFirstDay, applicationName, siteUri);
			}
			else if (failedCheckDate.Date.AddDays(10) <= DateTime.Today)
			{
				isCritical = true;

				message = string.Format(
					CultureInfo.CurrentCulture,
					Strings.UpdateCheckErrorFinal,
					applicationName,
					failedCheckDate.ToShortDateString(),
					siteUri);
			}
			else
			{
				message = string.Format(
					CultureInfo.CurrentCulture,
					Strings.UpdateCheckErrorSubsequentDays,
					applicationName,
					failedCheckDate.ToShortDateString(),
					siteUri,
					failedCheckDate.AddDays(10).ToShortDateString());
			}

			var result = isCritical ? DetailedUpdateInfo.CriticalError : DetailedUpdateInfo.Error;
			result.ErrorMessage = message;

			return result;
		}

		/// <summary>
		/// The host must equal a listed domain or be a subdomain of one, compared
		/// case-insensitively. Requiring the dot stops a host whose name merely ends with a listed
		/// domain's letters from matching.
		/// </summary>
		static bool ValidateHttpUri(Uri uri)
		{
			foreach (var allowedDomain in expectedUrlHostDomains)
			{
				if (string.Equals(uri.Host, allowedDomain, StringComparison.OrdinalIgnoreCase) ||
					uri.Host.EndsWith("." + allowedDomain, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns None when no update is available or the check was skipped, and Postponed or
		/// Canceled according to the user's choice. It returns Updating once the updater has
		/// started and the client has been told to close. suppressPrompts skips the dialog and
		/// installs directly.
		/// </summary>
		public ProductUpdateResult TryInstallUpdate(string startApplicationPath, string[] startApplicationParameters, bool suppressPrompts)
		{
			if (this.updateDefinition == null)
			{
				// Trying to update without first checking for an available update.
				this.CheckForDetailedUpdate();
			}

			// The implicit check above isn't forced, so a throttled skip leaves updateDetail null
			// and the method returns None.
			if (this.updateDetail == null || this.updateDetail.UpdateCheckResult != ProductUpdateCheckResult.UpdateAvailable)
			{
				return ProductUpdateResult.None;
			}

			if (this.updateDetail.IsFirstOffer)
			{
				// A first offer starts from Empty, dropping earlier postponement and check dates
				// before the new version and release date are recorded.
				this.checkData = UpdateCheckInfo.Empty;
			}

			this.checkData.Version = this.updateDetail.Version;
			this.checkData.AvailableUpdateReleaseDate = this.updateDetail.ReleaseDate; // Saving this to detect updates with the same version

			var userResponse = suppressPrompts ? UpdateMessageResult.InstallNow : this.ShowUpdateMessage(this.updateDetail);

			// Update the last update postponement date
			if (userResponse == UpdateMessageResult.Postpone && !this.updateDetail.HasBeenPostponed)
			{
				// Only the first postponement stamps the date, so later ones don't move it.
				// Setting LastCheckDate also restarts the check interval.
				this.checkData.DatePostponed = DateTime.Now;
				this.checkData.HasBeenPostponed = true;
				this.checkData.LastCheckDate = DateTime.Now;
			}

			var result = ProductUpdateResult.None;

			switch (userResponse)
			{
				case UpdateMessageResult.Postpone:
					result = ProductUpdateResult.Postponed;
					break;
				case UpdateMessageResult.CancelUpdate:
					result = ProductUpdateResult.Canceled;
					break;
				case UpdateMessageResult.InstallNow:
					var cancelToken = new ElvaVio.Common.SimpleCancellationToken();

					// BeforeClose can stop the install by canceling the token.
					this.updateClient.BeforeClose(cancelToken);

					// Clearing LastCheckDate makes the next check run regardless of the interval,
					// whether or not the install goes ahead.
					this.checkData.LastCheckDate = DateTime.MinValue;

					if (cancelToken.IsCanceled)
					{
						result = ProductUpdateResult.Canceled;

						// A canceled optional update counts as the first postponement; mandatory
						// ones are not marked postponed here.
						if (!this.updateDetail.IsMandatory && !this.checkData.HasBeenPostponed)
						{
							this.checkData.DatePostponed = DateTime.Now;
							this.checkData.HasBeenPostponed = true;
						}
					}

					break;
				default:
					break;
			}

			// State is saved before the updater starts, because StartUpdater ends by closing the
			// application.
			this.updateClient.SaveUpdateData(this.checkData.ToByteArray());

			if (result != ProductUpdateResult.None)
			{
				return result;
			}

			this.StartUpdater(this.CreateParameters(startApplicationPath, startApplicationParameters));

			return ProductUpdateResult.Updating;
		}

		public ProductUpdateResult TryInstallUpdate()
		{
			return this.TryInstallUpdate(null, null, false);
		}

		public ProductUpdateResult TryInstallUpdate(string startApplicationPath, string[] startApplicationParameters)
		{
			return this.TryInstallUpdate(startApplicationPath, startApplicationParameters, false);
		}

		/// <summary>
		/// Non-admins facing a machine installation get Postpone with no message unless the update
		/// is mandatory or soon will be. Otherwise the wording depends on first versus later offer
		/// and on mandatory status, and the answer is mapped to a result.
		/// </summary>
		UpdateMessageResult ShowUpdateMessage(DetailedUpdateInfo updateDetail)
		{
			string message = null;
			var customText = this.updateClient.CustomUpdateMessageSegment ?? string.Empty;
			var userCanUpdate = !this.updateClient.IsMachineInstallation || (this.updateClient.IsMachineInstallation && GeneralUtility.IsUserAdmin());
			if (!userCanUpdate)
			{
				if (updateDetail.IsMandatory)
				{
					message = string.Format(CultureInfo.CurrentCulture, Strings.MachineUpdateAvailableNonAdminMandatoryInstall, this.updateClient.ApplicationName);
				}
				else if (updateDetail.WillBeMandatorySoon)
				{
					message = string.Format(
						CultureInfo.CurrentCulture,
						Strings.MachineUpdateAvailableNonAdminMandatoryInstallSoon,
						updateDetail.MandatoryInstallationDate.ToShortDateString(),
						this.updateClient.ApplicationName);
				}
				else
				{
					// If this is a non-mandatory update, and the user is not admin, we immediately return the postponed result
					return UpdateMessageResult.Postpone;
				}
			}
			else if (updateDetail.IsFirstOffer)
			{
				if (updateDetail.IsMandatory)
				{
					message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableFirstOfferMandatoryInstall, customText);
				}
				else if (updateDetail.WillBeMandatorySoon)
				{
					message = string.Format(
						CultureInfo.CurrentCulture,
						Strings.UpdateAvailableFirstOfferMandatoryInstallSoon,
						updateDetail.MandatoryInstallationDate.ToShortDateString(),
						customText);
				}
				else
				{
					message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableFirstOffer, customText);
				}
			}
			else if (updateDetail.HasBeenPostponed || (!updateDetail.IsFirstOffer && !updateDetail.HasBeenPostponed))
			{
				if (updateDetail.IsMandatory)
				{
					message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableMandatoryInstallPreviousPostponement, customText);
				}
				else if (updateDetail.WillBeMandatorySoon)
				{
					message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableMandatoryInstallSoon, updateDetail.MandatoryInstallationDate.ToShortDateString(), customText);
				}
				else
				{
					message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableSubsequentOffer, this.updateClient.CustomUpdateMessageSegment);
				}
			}
			else if (updateDetail.IsMandatory)
			{
				message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableFirstOfferMandatoryInstall, customText);
			}

			var result = UpdateMessageResult.Postpone;

			// Optional updates get a yes/no prompt, plus a second confirmation when a restart may
			// be needed. A no at either prompt means postpone.
			if (userCanUpdate && !updateDetail.IsMandatory)
			{
				result = this.updateClient.DisplayYesNoMessage(message) ? UpdateMessageResult.InstallNow : UpdateMessageResult.Postpone;

				if (updateDetail.MayRequireRestart && result == UpdateMessageResult.InstallNow)
				{
					result = this.updateClient.DisplayYesNoMessage(Strings.UpdateMayRequireRestartConfirmation) ? UpdateMessageResult.InstallNow : UpdateMessageResult.Postpone;
				}
			}
			else
			{
				updateClient.DisplayMessage(message);

				// A mandatory update is installed right away; a user who can't update cancels it
				result = userCanUpdate ? UpdateMessageResult.InstallNow : UpdateMessageResult.CancelUpdate;
			}

			return result;
		}

		UpdateCheckInfo GetCheckData()
		{
			// Null stored data means nothing has been saved yet, and yields Empty.
			var updateData = this.updateClient.GetUpdateData();

			if (updateData != null)
			{
				return UpdateCheckInfo.FromByteArray(updateData);
			}

			return UpdateCheckInfo.Empty;
		}

		UpdateParameters CreateParameters(string startApplicationPath, string[] startApplicationParameters)
		{
			var parameters = new UpdateParameters();

			parameters.ApplicationName = this.updateClient.ApplicationName;

			var updatePackageRelativePath = this.updateClient.IsMachineInstallation ? this.updateDefinition.MachinePackageRelativeLocation : this.updateDefinition.UserPackageRelativeLocation;

			parameters.InstallationUrl = new Uri(this.updateLocation, new Uri(updatePackageRelativePath, UriKind.Relative));
			// CodeBase is a URI string, so it is turned into a local path before its folder is
			// taken.
			parameters.AssemblyFolderPath = Path.GetDirectoryName(new Uri(this.GetType().Assembly.CodeBase).LocalPath);

			if (!string.IsNullOrEmpty(startApplicationPath))
			{
				parameters.LaunchApplicationPath = startApplicationPath;

				if (startApplicationParameters != null && startApplicationParameters.Length > 0)
				{
					parameters.SetLaunchApplicationParameters(startApplicationParameters);
				}
			}

			return parameters;
		}

		void StartUpdater(UpdateParameters parameters)
		{
			var updaterAssembly = new Uri(typeof(ElvaVio.OfficeConnect.Windows.UpdateLauncher.Program).Assembly.CodeBase).LocalPath;

			// We copy all the files to a folder in the temp to overcome the problem with locked files
			var parentTempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(parentTempDir);

			// Each copy overwrites its target, and the GUID folder is new on every call, so
			// nothing from an earlier run is reused.
			var fileNamesToCopy = new[] { 
				updaterAssembly, 
				updaterAssembly + ".config",
				new Uri(typeof(UpdateParameters).Assembly.CodeBase).LocalPath, // ProductUpdate library
				new Uri(typeof(Logger).Assembly.CodeBase).LocalPath // Common library
			};

			foreach (var fileName in fileNamesToCopy)
			{
				File.Copy(fileName, Path.Combine(parentTempDir, Path.GetFileName(fileName)), true);
			}

			var argsText = string.Join(" ", parameters.ToArray());
			var startInfo = new ProcessStartInfo
			{
				Arguments = argsText,
				FileName = Path.Combine(parentTempDir, Path.GetFileName(updaterAssembly)),
				UseShellExecute = false,
				WindowStyle = ProcessWindowStyle.Hidden
			};

			// Disposing only releases the Process handle; the updater keeps running.
			using (Process.Start(startInfo))
			{
				// We don't wait for the process to start, we just close the main application so that the updater can finish installing the package.
			}

			this.updateClient.CloseApplication();
		}

		private enum UpdateMessageResult
		{
			InstallNow = 0,
			Postpone = 1,
			CancelUpdate = 2
		}
	}
}
