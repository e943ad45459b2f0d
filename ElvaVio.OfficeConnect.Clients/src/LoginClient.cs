using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Contains client logic for logging in.
	/// </summary>
	public class LoginClient
	{
		/// <summary>
		/// Holds all login providers used to attempt logins.
		/// </summary>
		private readonly IEnumerable<LoginProvider> loginProviders;

		/// <summary>
		/// Holds the connection info client to use when getting and updating connections.
		/// </summary>
		private readonly IConnectionInfoClient connectionInfoClient;

		/// <summary>
		/// Holds the login view client to get credentials from.
		/// </summary>
		private readonly ILoginViewClient loginViewClient;

		/// <summary>
		/// Holds the current connection information.
		/// </summary>
		private ConnectionInfo connectionInfo;

		/// <summary>
		/// Initializes a new instance of the <see cref="LoginClient"/> class that gets
		/// a valid login to ElvaVio API.
		/// </summary>
		/// <param name="connectionInfoClient">The connection info client to
		/// use to get connection information.</param>
		/// <param name="loginViewClient">The login view client to get a credential from.</param>
		/// <param name="providers">A list of login providers.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para><paramref name="connectionInfoClient"/> is <strong>null</strong>.</para>
		/// <para>-or-</para>
		/// <para><paramref name="loginViewClient"/> is <strong>null</strong>.</para>
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// <para><paramref name="providers"/> is null or empty.</para>
		/// </exception>
		public LoginClient(
			IConnectionInfoClient connectionInfoClient, ILoginViewClient loginViewClient, IEnumerable<LoginProvider> providers)
		{
			this.connectionInfoClient = connectionInfoClient ?? throw new ArgumentNullException(nameof(connectionInfoClient));
			this.loginViewClient = loginViewClient ?? throw new ArgumentNullException(nameof(loginViewClient));

			if (providers.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(providers));
			}

			// The connection must be loaded before SetLoginProvider, which reads its
			// LoginProviderId.
			connectionInfo = this.connectionInfoClient.GetConnection();
			this.loginProviders = providers;
			this.SetLoginProvider();
		}

		/// <summary>
		/// Gets the current <see cref="ElvaVio.Connection.CredentialFactory"/> that is needed to create Credentials
		/// </summary>
		/// <value>
		/// The credential factory.
		/// </value>
		public CredentialFactory CredentialFactory => this.LoginProvider?.CredentialFactory;

		/// <summary>
		/// Gets the current login provider.
		/// </summary>
		/// <value>The login provider.</value>
		public LoginProvider LoginProvider { get; private set; }

		/// <summary>
		/// Gets a credential from the specified login provider.
		/// </summary>
		/// <param name="preventLoginChange">If set to <c>true</c> prevents the login parameters change.</param>
		/// <remarks>If you set preventLoginChange you should also prevent showing BackToConnections command in your custom user interface.</remarks>
		/// <param name="requireNewLogin">if set to <c>true</c> prevent changing the login unless the user logs out.</param>
		/// <remarks>If you set requireNewLogin to true it reauires you to also set preventLoginChange to true.</remarks>
		/// <returns>A new <see cref="ICredential"/> instance.</returns>
		public ICredential GetCredential(bool preventLoginChange, bool requireNewLogin)
		{
			ICredential credential = null;
			LoginResult loginResult = null;
			// Kept so that a successful sign-in saves the connection only when the user actually
			// changed it.
			ConnectionInfo previousConnection = this.connectionInfo;
			LoginProvider currentLoginProvider = this.LoginProvider;
			ChangeLoginSettingsRequest previousSettingsChangeRequest = ChangeLoginSettingsRequest.None;

			// Loops until a dialog returns a credential or the user backs out; each pass either
			// shows a sign-in dialog or handles one settings request.
			while (credential == null)
			{
				// A pending settings request sends the pass to the else branch even when the
				// provider could sign in.
				if (currentLoginProvider.CanLogIn &&
				    previousSettingsChangeRequest == ChangeLoginSettingsRequest.None)
				{
					this.LoginProvider = currentLoginProvider;

					// Get credential
					WebLoginProvider webLoginProvider = currentLoginProvider as WebLoginProvider;
					if (webLoginProvider != null)
					{
						loginResult = this.loginViewClient.GetCredential(
							webLoginProvider,
							this.loginProviders,
							this.connectionInfoClient.GetConnections(),
							preventLoginChange,
							requireNewLogin);
					}
					else
					{
						UserLoginProvider userLoginProvider = currentLoginProvider as UserLoginProvider;
						if (userLoginProvider != null)
						{
							loginResult = this.loginViewClient.GetCredential(userLoginProvider, preventLoginChange);
						}
						else
						{
							// A provider that is neither web nor user based cannot show a dialog,
							// so the login ends with no credential.
							return null;
						}
					}

					if (loginResult.SettingsChangeRequest != ChangeLoginSettingsRequest.None)
					{
						// The request is handled on the next pass, in the else branch.
						previousSettingsChangeRequest = loginResult.SettingsChangeRequest;
					}
					else if (loginResult.HasConnectionChanged)
					{
						// The chosen connection is copied with properties applied before the
						// provider sees it.
						this.connectionInfo = this.connectionInfoClient.CreateConnectionWithPropertiesApplied(loginResult.NewConnection);
						currentLoginProvider.SetConnectionInfo(this.connectionInfo);
					}
					else if (loginResult.HasLoginProviderChanged)
					{
						currentLoginProvider = loginResult.NewLoginProvider;
						currentLoginProvider.SetConnectionInfo(this.connectionInfo);
					}
					else
					{
						// Success - return Credential
						if (loginResult.Credential != null)
						{
							bool shouldUpdateConnection = false;
							if (!String.Equals(
								this.connectionInfo.LoginProviderId,
								currentLoginProvider.Id,
								StringComparison.Ordinal))
							{
								// Set up to save loginProviderId
								this.connectionInfo.LoginProviderId = currentLoginProvider.Id;
								shouldUpdateConnection = true;
							}

							// The connection is saved when the provider id was just written into
							// it or it differs from the one this call started with.
							if (shouldUpdateConnection || !previousConnection.IsEquivalentTo(this.connectionInfo))
							{
								this.connectionInfoClient.UpdateConnection(this.connectionInfo);
								this.connectionInfoClient.SetCurrentConnection(this.connectionInfo);
							}
						}

						// A null credential returns here as well, ending the loop without saving
						// anything.
						return loginResult.Credential;
					}
				}
				else
				{
					// Missing common configuration forces the common properties dialog even when
					// no request was made.
					if (previousSettingsChangeRequest == ChangeLoginSettingsRequest.CommonProperties ||
					    currentLoginProvider.IsMissingCommonConfiguration)
					{
						// Change common configuration
						if (this.ChangeCommonConnectionProperties(currentLoginProvider))
						{
							IEnumerable<ConnectionProperty> commonProperties =
								this.connectionInfoClient.GetCommonProperties();
							if (!commonProperties.IsNullOrEmpty())
							{
								this.connectionInfo.ApplyCommonProperties(commonProperties);
							}
							else
							{
								// An empty common set clears the values from the connection
								// instead of leaving stale ones.
								this.connectionInfo.ResetCommonProperties();
							}

							currentLoginProvider.SetConnectionInfo(this.connectionInfo);
						}
						else if (currentLoginProvider.IsMissingCommonConfiguration)
						{
							// Cancelling is final only when the provider cannot work without
							// common configuration; otherwise the loop tries again.
							return null;
						}
					}
					else if (previousSettingsChangeRequest == ChangeLoginSettingsRequest.None ||
					         previousSettingsChangeRequest == ChangeLoginSettingsRequest.Connection)
					{
						// Manage connections or log in to a new connection
						ConnectionInfo newConnectionInfo = this.GetConnectionDefinition(currentLoginProvider);
						if (newConnectionInfo != null)
						{
							// Create connection
							newConnectionInfo = this.connectionInfoClient.CreateConnectionWithPropertiesApplied(newConnectionInfo);
							this.connectionInfoClient.SetCurrentConnection(newConnectionInfo);
							currentLoginProvider.SetConnectionInfo(newConnectionInfo);

							if (currentLoginProvider.CanLogIn)
							{
								this.connectionInfo = newConnectionInfo;
							}
							else
							{
								// The new connection is already saved as current even though this
								// login gives up.
								return null;
							}
						}
						else if (currentLoginProvider == this.LoginProvider &&
						         previousSettingsChangeRequest == ChangeLoginSettingsRequest.None)
						{
							// Change login provider
							currentLoginProvider = this.loginProviders.FirstOrDefault(p => p != currentLoginProvider) ??
							                       currentLoginProvider;
							currentLoginProvider?.SetConnectionInfo(this.connectionInfo);

							if (currentLoginProvider == null || currentLoginProvider == this.LoginProvider)
							{
								return null;
							}
						}
						else
						{
							// Cancel
							currentLoginProvider = this.LoginProvider;
						}
					}

					// The request is used up, so the next pass tries to sign in again.
					previousSettingsChangeRequest = ChangeLoginSettingsRequest.None;
				}
			}

			return null;
		}

		/// <summary>
		/// Sets the login provider based on the saved connection info.
		/// </summary>
		private void SetLoginProvider()
		{
			LoginProvider loginProvider = null;

			if (!String.IsNullOrEmpty(this.connectionInfo.LoginProviderId))
			{
				loginProvider = this.loginProviders.FirstOrDefault(p => String.Equals(this.connectionInfo.LoginProviderId, p.Id, StringComparison.Ordinal));
			}

			// A stored provider id that matches no provider falls back to matching by properties,
			// then to the first provider.
			if (loginProvider == null)
			{
				// Compare connection info to login provider metadata to see if we have a match
				loginProvider = this.MatchProvider() ?? this.loginProviders.FirstOrDefault();
			}

			// The constructor has already rejected an empty provider list, so a provider is always
			// found here.
			loginProvider.SetConnectionInfo(this.connectionInfo);
			this.LoginProvider = loginProvider;
		}

		/// <summary>
		/// Returns the login provider that most closely matches the current connection info.
		/// </summary>
		/// <returns>
		/// The login provider with the closest match in connection properties.
		/// </returns>
		private LoginProvider MatchProvider()
		{
			(LoginProvider Provider, int Score) bestMatch = (Provider: null, Score: 0);
			foreach (LoginProvider provider in this.loginProviders)
			{
				int totalMatches = 0;
				int totalUnique = 0;

				var valueProps = provider.GetConnectionPropertyMetadata()?.OfType<IValueConnectionPropertyMetadata>() ?? Enumerable.Empty<IValueConnectionPropertyMetadata>();
				foreach (IValueConnectionPropertyMetadata property in valueProps)
				{
					totalUnique++;
					if (this.connectionInfo.HasProperty(property.PropertyKey))
					{
						totalMatches++;
					}
				}

				// A provider without value properties scores 1 when every property of the
				// connection is common, which also holds for a connection with no properties at
				// all.
				if (totalUnique == 0)
				{
					// There were no unique properties, so match the common properties
					if (this.connectionInfo.Properties.All(p => p.IsCommon))
					{
						totalMatches++;
					}
				}

				// A strictly higher score is needed, so ties keep the earlier provider and a score
				// of 0 never matches.
				if (totalMatches > bestMatch.Score)
				{
					bestMatch = (Provider: provider, Score: totalMatches);
				}
			}

			return bestMatch.Provider;
		}

		/// <summary>
		/// handles the login retries.
		/// </summary>
		/// <param name="loginProvider">The login provider to use.</param>
		/// <returns>A connection info instance or null.</returns>
		[SuppressMessage(
			"Microsoft.Design",
			"CA1062:ValidateArgumentsOfPublicMethods",
			MessageId = "loginProvider",
			Justification = "Not for api consumers")]
		private ConnectionInfo GetConnectionDefinition(LoginProvider loginProvider)
		{
			loginProvider.SetConnectionInfo(this.connectionInfo);
			return this.loginViewClient.ManageConnections(loginProvider, this.connectionInfoClient);
		}

		/// <summary>
		/// Opens a window to change the common configuration properties.
		/// </summary>
		/// <param name="loginProvider">A login provider to use to read
		/// the common configuration properties.</param>
		/// <returns><strong>true</strong> if the properties were
		/// changed; otherwise, false.</returns>
		[SuppressMessage(
			"Microsoft.Design",
			"CA1062:ValidateArgumentsOfPublicMethods",
			MessageId = "loginProvider",
			Justification = "Not for api consumers")]
		private bool ChangeCommonConnectionProperties(LoginProvider loginProvider)
		{
			loginProvider.SetConnectionInfo(this.connectionInfo);
			return this.loginViewClient.ChangeCommonConnectionProperties(loginProvider, this.connectionInfoClient);
		}
	}
}
