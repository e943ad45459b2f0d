using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;
using Wpf = System.Windows;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Contains client methods for showing the login view.
	/// </summary>
	public class LoginViewClient : ILoginViewClient
	{
		private string userName;
		private readonly ISharedSettingsClient settingsClient = null;
		private readonly IWebBrowserSizeTracker webBrowserSizeTracker = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="LoginViewClient"/> class.
		/// </summary>
		public LoginViewClient()
		{
			this.settingsClient = new SharedSettingsClient();
			this.webBrowserSizeTracker = new WebBrowserSizeTracker(this.settingsClient);
		}

		/// <summary>
		/// Gets or sets the parent window info provider.
		/// </summary>
		/// <value>The parent window info provider.</value>
		public IWindowInfoProvider ParentWindowInfoProvider { get; set; }

		/// <summary>
		/// Gets a credential from the specified web login provider.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="loginProviders">The login providers.</param>
		/// <param name="connections">The connections.</param>
		/// <param name="preventLoginChange">if set to <c>true</c>
		/// prevents login parameters change.</param>
		/// <param name="requireNewLogin">if set to <c>true</c> prevents
		/// changing login unless the user logs out.</param>
		/// <returns>The <see cref="LoginResult"/>.</returns>
		[SuppressMessage(
			"Microsoft.Design",
			"CA1031:DoNotCatchGeneralExceptionTypes",
			Justification = "API boundary.")]
		public LoginResult GetCredential(
			WebLoginProvider provider,
			IEnumerable<LoginProvider> loginProviders,
			IEnumerable<ConnectionInfo> connections,
			bool preventLoginChange,
			bool requireNewLogin)
		{
			// Both dialog paths below need the parent window handle.
			if (this.ParentWindowInfoProvider == null)
			{
				throw new InvalidOperationException(
					"The parent window info provider must be set before getting credentials.");
			}
			
			// When the login cannot change, the model gets only the provider, so no other
			// providers or connections are offered.
			var model = preventLoginChange ? new WebLoginViewModel(provider) { DisableConnectionChange = true} : new WebLoginViewModel(provider, loginProviders, connections);
			model.RequireNewLogin = requireNewLogin;

			// WPF windows need a single-threaded apartment; when the caller is not on one, the
			// dialog runs on a new STA thread and the caller waits for it.
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
			{
				using (WebLoginWindow window = new WebLoginWindow(model, webBrowserSizeTracker))
				{
					window.ShowDialog(this.ParentWindowInfoProvider.WindowHandle, true);
				}
			}
			else
			{
				Thread thread = new Thread(() =>
				{
					using (WebLoginWindow window = new WebLoginWindow(model, webBrowserSizeTracker))
					{
						window.ShowDialog(this.ParentWindowInfoProvider.WindowHandle, true);
						// Stops the dispatcher of the temporary thread so the thread can end and
						// Join returns.
						window.Dispatcher.InvokeShutdown();
					}
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				thread.Join();
			}

			// The result is filled in by the window through the shared model.
			return model.Result;
		}

		/// <summary>
		/// Manages the connections using the specified login provider.
		/// </summary>
		/// <param name="loginProvider">The login provider to use.</param>
		/// <param name="connectionInfoClient">The connection info client.</param>
		/// <returns>The selected connection or null if none were selected.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="loginProvider"/>
		/// is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="connectionInfoClient"/>
		/// is null.</exception>
		public ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
		{
			if (loginProvider == null)
			{
				throw new ArgumentNullException(nameof(loginProvider));
			}

			if (connectionInfoClient == null)
			{
				throw new ArgumentNullException(nameof(connectionInfoClient));
			}

			ManageConnectionsViewModel model = new ManageConnectionsViewModel(loginProvider, connectionInfoClient);
			ManageConnectionsWindow window = new ManageConnectionsWindow(model);
			// A null dialog result makes Value throw, so the window is expected to always set true
			// or false.
			if (!window.ShowDialog(Win32Window.CurrentProcessWindow, true).Value)
			{
				return null;
			}

			// The selection is copied with properties applied before it is returned.
			return connectionInfoClient.CreateConnectionWithPropertiesApplied(model.CurrentConnection);
		}

		/// <summary>
		/// Changes the common connection properties.
		/// </summary>
		/// <param name="loginProvider">The login provider to use to define which common
		/// connection properties are available.</param>
		/// <param name="connectionInfoClient">The connection info client to save the common connection
		/// properties if the user changes them.</param>
		/// <returns><strong>true</strong> if the properties were
		/// changed; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="loginProvider"/>
		/// is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="connectionInfoClient"/>
		/// is null.</exception>
		public bool ChangeCommonConnectionProperties(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
		{
			if (loginProvider == null)
			{
				throw new ArgumentNullException(nameof(loginProvider));
			}

			if (connectionInfoClient == null)
			{
				throw new ArgumentNullException(nameof(connectionInfoClient));
			}

			ManageCommonConnectionPropertiesViewModel model = new ManageCommonConnectionPropertiesViewModel(loginProvider, connectionInfoClient);
			ManageCommonConnectionPropertiesWindow window = new ManageCommonConnectionPropertiesWindow(model);
			return window.ShowDialog(Win32Window.CurrentProcessWindow, true).Value;
		}

		/// <summary>
		/// Gets a user login provider from the specified login provider.
		/// </summary>
		/// <param name="provider">The login provider to use.</param>
		/// <param name="preventLoginChange">if set to <c>true</c>
		/// prevents login parameters change.</param>
		/// <returns>A user login provider.</returns>
		[SuppressMessage(
			"Microsoft.Design",
			"CA1062:ValidateArgumentsOfPublicMethods",
			MessageId = "provider",
			Justification = "Not for api consumers.")]
		public LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			// With a fixed login, the remembered user name is passed to the form; otherwise the
			// form starts empty and is filled below.
			string lastUserName = preventLoginChange
				? ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName)
				: String.Empty;

			using (var dialog = new LoginForm(
					ApplicationMessageBox.DefaultOwner,
					lastUserName,
					ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.AdaptivePlanningPassword),
					provider.CredentialFactory))
			{
				UserCredential credential;
				if (preventLoginChange)
				{
					// The form's user name is then replaced by the one from the last sign-in in
					// this instance, and it cannot be edited.
					dialog.UserName = this.userName;
					dialog.DisableUserName = true;
				}
				else
				{
					string lastUsernameRemembered = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName);
					dialog.RememberUserName = !String.IsNullOrEmpty(lastUsernameRemembered);
					if (String.IsNullOrEmpty(dialog.UserName))
					{
						// Initialize the UI with data from registry.
						dialog.UserName = String.IsNullOrEmpty(lastUsernameRemembered) ? this.userName : lastUsernameRemembered;
					}
				}

				credential = dialog.GetCredential() as UserCredential;

				if (!preventLoginChange)
				{
					// Store the remembered user name.
					ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName, dialog.RememberUserName ? dialog.UserName : String.Empty);
					// A cancelled dialog leaves a null credential, which clears the name kept for
					// later calls.
					this.userName = credential?.UserName;
				}

				return new LoginResult(credential);
			}
		}
	}
}
