using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// The model of the web log-on window: the provider's log-on page, the providers and connections the user
	/// can switch to, and the <see cref="LoginResult"/> the window ends with.
	/// </summary>
	public class WebLoginViewModel : INotifyPropertyChanged
	{
		private LoginProvider selectedLoginProvider;
		private ConnectionInfo selectedConnection;

		public WebLoginViewModel(WebLoginProvider provider)
			: this(provider, new LoginProvider[] { provider }, Enumerable.Empty<ConnectionInfo>())
		{
		}

		public WebLoginViewModel(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections)
		{
			this.Provider = provider ?? throw new ArgumentNullException(nameof(provider));
			this.LoginProviders = (loginProviders ?? Enumerable.Empty<LoginProvider>()).ToList();
			this.Connections = (connections ?? Enumerable.Empty<ConnectionInfo>()).ToList();
			this.selectedLoginProvider = provider;
			this.selectedConnection = this.Connections.FirstOrDefault(c => c.Id == provider.ConnectionInfo?.Id);

			// Closing the window without logging on cancels the log-on.
			this.Result = new LoginResult((ICredential)null);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised when the window has its result and closes.
		/// </summary>
		public event EventHandler CloseRequested;

		public WebLoginProvider Provider { get; }

		public string Title => this.Provider.LoginDisplay?.DisplayName;

		public Uri LoginUrl => this.Provider.LoginUrl;

		public IList<LoginProvider> LoginProviders { get; }

		public IList<ConnectionInfo> Connections { get; }

		public bool DisableConnectionChange { get; set; }

		public bool RequireNewLogin { get; set; }

		public bool CanChangeLoginProvider => !this.DisableConnectionChange && this.LoginProviders.Count > 1;

		public bool CanChangeConnection => !this.DisableConnectionChange;

		public LoginResult Result { get; private set; }

		/// <summary>
		/// Gets or sets the provider to log on with; choosing another one ends the window with it.
		/// </summary>
		public LoginProvider SelectedLoginProvider
		{
			get
			{
				return this.selectedLoginProvider;
			}

			set
			{
				if (value != null && value != this.selectedLoginProvider)
				{
					this.selectedLoginProvider = value;
					this.OnPropertyChanged(nameof(this.SelectedLoginProvider));
					this.Close(new LoginResult(value));
				}
			}
		}

		/// <summary>
		/// Gets or sets the connection to log on to; choosing another one ends the window with it.
		/// </summary>
		public ConnectionInfo SelectedConnection
		{
			get
			{
				return this.selectedConnection;
			}

			set
			{
				if (value != null && value != this.selectedConnection)
				{
					this.selectedConnection = value;
					this.OnPropertyChanged(nameof(this.SelectedConnection));
					this.Close(new LoginResult(value));
				}
			}
		}

		/// <summary>
		/// Determines whether the browser is being sent to the provider's own protocol, which carries the
		/// log-on result instead of a page.
		/// </summary>
		public bool IsCustomProtocol(Uri uri)
		{
			return this.Provider.RedirectsToCustomProtocol
				&& uri != null
				&& string.Equals(uri.Scheme, this.Provider.CustomProtocolScheme, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Tries to make a credential of the page the browser shows; ends the window when it succeeds.
		/// </summary>
		public bool TryLogIn(Uri pageUrl, string pageBody)
		{
			var credential = this.Provider.CredentialFactory?.CreateCredential(new WebCredentialSource(pageUrl, pageBody));
			if (credential == null)
			{
				return false;
			}

			this.Close(new LoginResult(credential));

			return true;
		}

		public void ManageConnections()
		{
			this.Close(new LoginResult(ChangeLoginSettingsRequest.Connection));
		}

		public void ChangeCommonProperties()
		{
			this.Close(new LoginResult(ChangeLoginSettingsRequest.CommonProperties));
		}

		private void Close(LoginResult result)
		{
			this.Result = result;
			this.CloseRequested?.Invoke(this, EventArgs.Empty);
		}

		private void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
