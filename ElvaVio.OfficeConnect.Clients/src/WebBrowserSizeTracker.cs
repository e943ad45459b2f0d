using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Tracks sizes of the web browser controls and saves them after all operations have completed.
	/// </summary>
	public class WebBrowserSizeTracker : IWebBrowserSizeTracker
	{
		/// <summary>
		/// Holds the settings client instance.
		/// </summary>
		private readonly ISharedSettingsClient settingsClient;

		/// <summary>
		/// Holds the sizes collection.
		/// </summary>
		private readonly WebBrowserSizeCollection sizes;
		/// <summary>
		/// Set by UpdateSize only, so ClearSize alone does not cause a save.
		/// </summary>
		private bool sizesChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="WebBrowserSizeTracker"/> class.
		/// </summary>
		/// <param name="settingsClient">The settings client to use to retrieve and save settings.</param>
		public WebBrowserSizeTracker(ISharedSettingsClient settingsClient)
		{
			this.settingsClient = settingsClient ?? throw new ArgumentNullException(nameof(settingsClient));
			// The tracker edits the settings' own collection, so a later Save writes the changes.
			this.sizes = this.settingsClient.BrowserSizes;
		}

		/// <summary>
		/// Updates the tracked size for the specified URL.
		/// </summary>
		/// <param name="url">The URL to record the size for.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		public void UpdateSize(Uri url, int width, int height)
		{
			// Sizes are keyed by the address without query and fragment, so the same page with
			// different parameters shares one size.
			url = GetReducedUrl(url);
			// An existing entry is removed first so the collection never holds two sizes for one
			// address.
			RemoveSize(url);
			this.sizes.Add(new WebBrowserSize(url, width, height));
			this.sizesChanged = true;
		}

		/// <summary>
		/// Gets the size for the specified URL.
		/// </summary>
		/// <param name="url">The <see cref="Uri"/> to get the size for.</param>
		/// <returns>The tuple identifying the width and height.</returns>
		public (int width, int height) GetSize(Uri url)
		{
			url = GetReducedUrl(url);
			if (this.sizes.Contains(url))
			{
				WebBrowserSize size = this.sizes[url];
				return (size.Width, size.Height);
			}

			// A size of 0 by 0 means no size was recorded.
			return (width: 0, height: 0);
		}

		/// <summary>
		/// Clears an existing size for the specified URL.
		/// </summary>
		/// <param name="url">The <see cref="Uri"/> to clear the size for.</param>
		public void ClearSize(Uri url)
		{
			url = GetReducedUrl(url);
			RemoveSize(url);
		}

		/// <summary>
		/// Performs changes to persist web windows sizes.
		/// </summary>
		public void CompleteTracking()
		{
			if (this.sizesChanged)
			{
				// Nothing is written when no size was updated.
				this.settingsClient.Save();
			}
		}

		/// <summary>
		/// Removes a size from the collection if a size for the specified URL exists.
		/// </summary>
		/// <param name="url">The <see cref="Uri"/> to remove.</param>
		private void RemoveSize(Uri url)
		{
			if (this.sizes.Contains(url))
			{
				this.sizes.Remove(url);
			}
		}

		/// <summary>
		/// Gets a <see cref="Uri"/> that can be used to track a reduced form of connection parameters.
		/// </summary>
		/// <param name="url">The original <see cref="Uri"/>.</param>
		/// <returns>A <see cref="Uri"/> without query string parameters and fragments.</returns>
		private static Uri GetReducedUrl(Uri url)
		{
			// UriBuilder throws on a null address.
			UriBuilder builder = new UriBuilder(url)
			{
				Query = string.Empty,
				Fragment = string.Empty
			};

			return builder.Uri;
		}
	}
}
