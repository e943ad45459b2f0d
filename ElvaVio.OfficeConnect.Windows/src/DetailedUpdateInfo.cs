using System;

namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Result of an update check: whether the update definition offers an update for the installed
	/// version and, if it does, how far the user may still put it off.
	/// </summary>
	public class DetailedUpdateInfo
	{
		DetailedUpdateInfo(ProductUpdateCheckResult updateCheckResult)
		{
			this.UpdateCheckResult = updateCheckResult;
			this.MandatoryInstallationDate = DateTime.MaxValue;
		}

		/// <summary>
		/// Compares the offered version with the installed one. An offer is an update when its
		/// version is higher, or lower for a definition marked as a downgrade; an equal version is
		/// never an update.
		/// </summary>
		public DetailedUpdateInfo(ProductUpdateDefinition updateDefinition, UpdateCheckInfo checkData, bool isMachineInstallation)
			: this(ProductUpdateCheckResult.NoUpdate)
		{
			if (updateDefinition == null)
			{
				throw new ArgumentNullException(nameof(updateDefinition));
			}

			this.Version = updateDefinition.Version;
			this.ReleaseDate = updateDefinition.ReleaseDate;
			this.MayRequireRestart = updateDefinition.MayRequireRestart;
			this.IsMachineInstallation = isMachineInstallation;

			var isUpdate = updateDefinition.IsDowngrade ? this.Version < InstalledVersion : this.Version > InstalledVersion;
			if (!isUpdate)
			{
				return;
			}

			this.UpdateCheckResult = ProductUpdateCheckResult.UpdateAvailable;

			// The check data remembers the last offer by version and release date (see UpdateCheckInfo.Equals).
			var offer = new UpdateCheckInfo { Version = this.Version, AvailableUpdateReleaseDate = this.ReleaseDate };
			this.IsFirstOffer = checkData != offer;
			this.HasBeenPostponed = !this.IsFirstOffer && checkData.HasBeenPostponed;
			this.MandatoryInstallationDate = GetMandatoryInstallationDate(updateDefinition, this.HasBeenPostponed ? checkData.DatePostponed : (DateTime?)null);
			this.IsMandatory = DateTime.Now >= this.MandatoryInstallationDate;
			this.WillBeMandatorySoon = !this.IsMandatory && this.MandatoryInstallationDate != DateTime.MaxValue;
		}

		/// <summary>
		/// Gets the version of the installed product (the version this assembly was built with).
		/// </summary>
		public static Version InstalledVersion => typeof(DetailedUpdateInfo).Assembly.GetName().Version;

		public static DetailedUpdateInfo UpdateCheckSkipped => new DetailedUpdateInfo(ProductUpdateCheckResult.UpdateCheckSkipped);

		public static DetailedUpdateInfo Error => new DetailedUpdateInfo(ProductUpdateCheckResult.Error);

		public static DetailedUpdateInfo CriticalError => new DetailedUpdateInfo(ProductUpdateCheckResult.CriticalError);

		public ProductUpdateCheckResult UpdateCheckResult { get; }

		public bool IsUpdateAvailable => this.UpdateCheckResult == ProductUpdateCheckResult.UpdateAvailable;

		public bool IsErrorResult => this.UpdateCheckResult == ProductUpdateCheckResult.Error || this.UpdateCheckResult == ProductUpdateCheckResult.CriticalError;

		public string ErrorMessage { get; set; }

		public Version Version { get; }

		public DateTime ReleaseDate { get; }

		public bool MayRequireRestart { get; }

		public bool IsMachineInstallation { get; }

		/// <summary>
		/// Gets a value indicating whether this update has not been offered before.
		/// </summary>
		public bool IsFirstOffer { get; }

		public bool HasBeenPostponed { get; }

		/// <summary>
		/// Gets the date from which the update can no longer be put off; DateTime.MaxValue when it
		/// never becomes mandatory.
		/// </summary>
		public DateTime MandatoryInstallationDate { get; }

		public bool IsMandatory { get; }

		public bool WillBeMandatorySoon { get; }

		/// <summary>
		/// A high priority update is mandatory from its release and a low priority one never.
		/// Otherwise it may be put off for at most maxPostponement days after its release and, once
		/// postponed, for at most allowedPostponement days after the first postponement; a value
		/// of 0 or less sets no limit.
		/// </summary>
		static DateTime GetMandatoryInstallationDate(ProductUpdateDefinition updateDefinition, DateTime? datePostponed)
		{
			switch (updateDefinition.Priority)
			{
				case ProductUpdatePriority.High:
					return updateDefinition.ReleaseDate;
				case ProductUpdatePriority.Low:
					return DateTime.MaxValue;
			}

			var result = DateTime.MaxValue;
			if (updateDefinition.MaxPostponement > 0)
			{
				result = updateDefinition.ReleaseDate.AddDays(updateDefinition.MaxPostponement);
			}

			if (datePostponed.HasValue && updateDefinition.AllowedPostponement > 0)
			{
				var postponementEnd = datePostponed.Value.AddDays(updateDefinition.AllowedPostponement);
				if (postponementEnd < result)
				{
					result = postponementEnd;
				}
			}

			return result;
		}
	}
}
