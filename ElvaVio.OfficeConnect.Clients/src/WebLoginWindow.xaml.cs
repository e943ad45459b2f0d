using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Shows the web log-on page of a <see cref="ElvaVio.Connection.WebLoginProvider"/> and makes the
	/// credential of the page the log-on ends on.
	/// </summary>
	public partial class WebLoginWindow : Window, IDisposable
	{
		private readonly WebLoginViewModel model;
		private readonly IWebBrowserSizeTracker sizeTracker;

		public WebLoginWindow(WebLoginViewModel model, IWebBrowserSizeTracker sizeTracker)
		{
			this.model = model ?? throw new ArgumentNullException(nameof(model));
			// The tracker is optional; without one no size is restored or stored.
			this.sizeTracker = sizeTracker;

			this.InitializeComponent();

			this.DataContext = model;
			this.MinWidth = model.Provider.MinimumBrowserWidth;
			this.MinHeight = model.Provider.MinimumBrowserHeight;

			// A stored size is used only when both sides are positive; (0, 0) or a partial size
			// leaves the window's own size.
			var size = sizeTracker?.GetSize(model.LoginUrl) ?? (0, 0);
			if (size.width > 0 && size.height > 0)
			{
				this.Width = size.width;
				this.Height = size.height;
			}

			model.CloseRequested += this.ModelCloseRequested;
		}

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);

			// The reset comes before the first navigation, so the page cannot reuse an earlier
			// log-on.
			if (this.model.RequireNewLogin)
			{
				this.model.Provider.ResetLogin();
			}

			if (this.model.LoginUrl != null)
			{
				this.browser.Navigate(this.model.LoginUrl);
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// The size is kept only when the close goes ahead.
			if (!e.Cancel && this.sizeTracker != null && this.model.LoginUrl != null)
			{
				this.sizeTracker.UpdateSize(this.model.LoginUrl, (int)this.ActualWidth, (int)this.ActualHeight);
				this.sizeTracker.CompleteTracking();
			}
		}

		public void Dispose()
		{
			this.model.CloseRequested -= this.ModelCloseRequested;
			this.browser.Dispose();
		}

		private void BrowserNavigating(object sender, NavigatingCancelEventArgs e)
		{
			if (this.model.IsCustomProtocol(e.Uri))
			{
				// The browser cannot load a custom protocol URI, so navigation stops and the URI
				// goes to the model with no page body.
				e.Cancel = true;
				this.model.TryLogIn(e.Uri, null);
			}
		}

		private void BrowserLoadCompleted(object sender, NavigationEventArgs e)
		{
			// The document is a COM object read late-bound; there is no body when no document is
			// loaded.
			dynamic document = this.browser.Document;
			string body = document?.documentElement?.outerHTML;

			if (e.Uri != null)
			{
				this.model.TryLogIn(e.Uri, body);
			}
		}

		private void ManageConnectionsClick(object sender, RoutedEventArgs e)
		{
			this.model.ManageConnections();
		}

		private void SettingsClick(object sender, RoutedEventArgs e)
		{
			this.model.ChangeCommonProperties();
		}

		private void ModelCloseRequested(object sender, EventArgs e)
		{
			// Unsubscribing first means a later request cannot set DialogResult again on a closed
			// window.
			this.model.CloseRequested -= this.ModelCloseRequested;
			// Setting DialogResult closes the dialog; it is true only when a credential was made.
			this.DialogResult = this.model.Result.Credential != null;
		}
	}
}
