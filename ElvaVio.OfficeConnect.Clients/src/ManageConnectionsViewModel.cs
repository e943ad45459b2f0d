using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// The model of the connections window: the stored connections, the one chosen, and the provider's
	/// properties of the chosen one.
	/// </summary>
	public class ManageConnectionsViewModel : INotifyPropertyChanged
	{
		private readonly LoginProvider loginProvider;
		private readonly IConnectionInfoClient connectionInfoClient;
		private ConnectionInfo currentConnection;
		private IList<ConnectionPropertyMetadata> properties;

		/// <summary>
		/// Both arguments are required. The connection list is read once here, and later changes go
		/// through this model.
		/// </summary>
		public ManageConnectionsViewModel(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
		{
			this.loginProvider = loginProvider ?? throw new ArgumentNullException(nameof(loginProvider));
			this.connectionInfoClient = connectionInfoClient ?? throw new ArgumentNullException(nameof(connectionInfoClient));

			this.Connections = new ObservableCollection<ConnectionInfo>(connectionInfoClient.GetConnections());
			// Picks the stored connection with the provider's current Id, else the first one. With
			// no stored connections it stays null and Properties is empty.
			this.CurrentConnection = this.Connections.FirstOrDefault(c => c.Id == loginProvider.ConnectionInfo?.Id) ?? this.Connections.FirstOrDefault();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Title => this.loginProvider.LoginDisplay?.ManageConnectionsTitle ?? "Manage Connections";

		public string NewConnectionText => this.loginProvider.LoginDisplay?.NewConnectionButtonText ?? "New Connection";

		public ObservableCollection<ConnectionInfo> Connections { get; }

		/// <summary>
		/// Without multiple connection support only one connection may exist, so adding is allowed
		/// only while the list is empty.
		/// </summary>
		public bool CanAddConnection => this.loginProvider.AreMultipleConnectionsSupported || this.Connections.Count == 0;

		/// <summary>
		/// Gets or sets the chosen connection.
		/// </summary>
		public ConnectionInfo CurrentConnection
		{
			get
			{
				return this.currentConnection;
			}

			set
			{
				this.currentConnection = value;
				// Properties are rebuilt from the provider on every set, so values entered but not
				// saved are dropped when the choice changes. Null gives an empty list, never a
				// null one.
				this.properties = value == null ? new List<ConnectionPropertyMetadata>() : this.loginProvider.GetConnectionPropertyMetadata(value).ToList();
				this.OnPropertyChanged(nameof(this.CurrentConnection));
				this.OnPropertyChanged(nameof(this.Properties));
			}
		}

		/// <summary>
		/// Gets the provider's properties of the chosen connection.
		/// </summary>
		public IList<ConnectionPropertyMetadata> Properties => this.properties;

		public void AddConnection()
		{
			var connection = this.connectionInfoClient.CreateNewConnection();
			this.Connections.Add(connection);
			this.CurrentConnection = connection;
			// CanAddConnection depends on Connections.Count, which just changed.
			this.OnPropertyChanged(nameof(this.CanAddConnection));
		}

		public void RemoveConnection()
		{
			if (this.CurrentConnection == null)
			{
				return;
			}

			// The stored connection is removed before the list entry. The next choice is the first
			// one left, or null when none remain.
			this.connectionInfoClient.RemoveConnection(this.CurrentConnection);
			this.Connections.Remove(this.CurrentConnection);
			this.CurrentConnection = this.Connections.FirstOrDefault();
			this.OnPropertyChanged(nameof(this.CanAddConnection));
		}

		/// <summary>
		/// Stores the chosen connection with the property values entered.
		/// </summary>
		/// <returns><c>true</c> when a connection is chosen and its values are valid.</returns>
		public bool Save()
		{
			// Warnings alone do not block saving; only an error that is more than a warning does.
			if (this.CurrentConnection == null || this.Properties.OfType<ValueConnectionPropertyMetadata>().Any(p => p.HasErrors && !p.HasOnlyWarnings))
			{
				return false;
			}

			// Values are applied before the update so the stored connection carries them.
			this.CurrentConnection.ApplyPropertyValues(this.Properties);
			this.connectionInfoClient.UpdateConnection(this.CurrentConnection);

			return true;
		}

		private void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
