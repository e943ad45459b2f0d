using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// The model of the common connection properties window: the properties that a log-on provider shares
	/// between all connections.
	/// </summary>
	public class ManageCommonConnectionPropertiesViewModel
	{
		private readonly IConnectionInfoClient connectionInfoClient;

		public ManageCommonConnectionPropertiesViewModel(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
		{
			if (loginProvider == null)
			{
				throw new ArgumentNullException(nameof(loginProvider));
			}

			this.connectionInfoClient = connectionInfoClient ?? throw new ArgumentNullException(nameof(connectionInfoClient));
			this.Title = loginProvider.LoginDisplay?.DisplayName;
			this.Properties = loginProvider.GetCommonConnectionPropertyMetadata(connectionInfoClient.GetConnections()).ToList();
		}

		public string Title { get; }

		public IList<ConnectionPropertyMetadata> Properties { get; }

		/// <summary>
		/// Stores the property values entered.
		/// </summary>
		/// <returns><c>true</c> when the values are valid and stored.</returns>
		public bool Save()
		{
			var values = this.Properties.OfType<ValueConnectionPropertyMetadata>().ToList();
			if (values.Any(p => p.HasErrors && !p.HasOnlyWarnings))
			{
				return false;
			}

			if (values.Count > 0)
			{
				this.connectionInfoClient.UpdateCommonProperties(values);
			}

			return true;
		}
	}
}
