using System;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.DataAccess;
using IO = ElvaVio.Planning.Client;
using System.Configuration;

namespace ElvaVio.Reporting.DataAdapter.AP
{
	/// <summary>
	/// Factory to create Planning Data Provider for sending request safety.
	/// </summary>
	internal class PlanningDataProviderFactory : IPlanningDataProviderFactory
	{
		public PlanningDataProviderFactory(ConnectionInfo connectionInfo, int requestTimeout)
		{
			// The caching switch defaults to off, and a missing or unparsable EnableElementCaching
			// value leaves it off.
			this.connectionInfo = connectionInfo ?? throw new ArgumentNullException("connectionInfo");
			this.requestTimeout = requestTimeout;

			bool result;
			if (bool.TryParse(ConfigurationManager.AppSettings.Get(EnableCachingConfigKey), out result))
			{
				isCachingEnabled = result;
			}
		}
		public PlanningDataProvider Create(ICredential credential, string instanceCode)
		{
			return this.Create(credential, false, instanceCode);
		}

		public PlanningDataProvider Create(ICredential credential, bool cacheResponse, string instanceCode)
		{
			// SafeDisposableExecute runs the setup on the new provider; the name suggests the
			// provider is disposed if registration throws.
			return GeneralUtility.SafeDisposableExecute(
				dataProvider =>
				{
					// Caching needs the config switch, a non-empty instance code and the caller's
					// request all together; otherwise only the live data source is registered.
					if (isCachingEnabled && !string.IsNullOrEmpty(instanceCode) && cacheResponse)
					{
						dataProvider.RegisterDataCache(new XmlCache(credential, instanceCode));
					}
					dataProvider.RegisterDataSource(new PlanningClientDataSource(connectionInfo.DataSourceUri, credential, this.requestTimeout, instanceCode));

				}, () => new PlanningDataProvider());
		}

		public PlanningDataProvider CreateCacheProvider(ICredential credential, string instanceCode)
		{
			// This provider reads only from the XML cache and never from the live service.
			return GeneralUtility.SafeDisposableExecute(p => p.RegisterDataSource(new XmlDataSource(credential, instanceCode)), () => new PlanningDataProvider());
		}

		/// <summary>
		/// Key which specifies whether caching should be enabled in the AP Data Adapter.
		/// </summary>
		private const string EnableCachingConfigKey = "EnableElementCaching";

		/// <summary>
		/// Stores connection info used for getting data from AP.
		/// </summary>
		private readonly ConnectionInfo connectionInfo;

		/// <summary>
		/// Stores the time to wait for the response before it times out.  This is based off of the HTTPWebRequest.TimeOut property (a value in milliseconds or 0)
		/// </summary>
		private readonly int requestTimeout;

		private readonly bool isCachingEnabled = false;
	}
}
