using System;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Settings;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Client for retrieving values from shared configuration files.
	/// </summary>
	public class SharedSettingsClient : ISharedSettingsClient
	{
		/// <summary>
		/// Holds the lock used while saving.
		/// </summary>
		private readonly object saveLock = new object();

		/// <summary>
		/// Holds the shared settings instance.
		/// </summary>
		private SharedSettings settingsInstance = SharedSettings.Default;

		/// <summary>
		/// Gets a collection of saved web browser sizes.
		/// </summary>
		/// <value>The browser sizes.</value>
		public WebBrowserSizeCollection BrowserSizes => this.settingsInstance.BrowserSizes ?? (this.settingsInstance.BrowserSizes = new WebBrowserSizeCollection());

		/// <summary>
		/// Gets or sets the id of the last connection used.
		/// </summary>
		/// <value>The id of the last connection used.</value>
		public Guid LastConnectionId
		{
			get
			{
				return this.settingsInstance.LastConnectionId;
			}

			set
			{
				this.settingsInstance.LastConnectionId = value;
			}
		}

		/// <summary>
		/// Saves the client settings.
		/// </summary>
		public void Save()
		{
			// Saves are serialized for this instance; other instances lock separately.
			lock (this.saveLock)
			{
				this.settingsInstance.Save();
			}
		}

		/// <summary>
		/// Sets the settings instance.
		/// </summary>
		/// <param name="settings">The settings class.</param>
		internal void SetSettingsInstance(SharedSettings settings)
		{
			// Replaces the instance used for all later reads and saves.
			this.settingsInstance = settings;
		}
	}
}
