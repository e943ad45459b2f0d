/*
 * Aggregates the generated providers for accounts, dimensions, calendar, contexts and scenarios,
 * handing the settings object to the three that take it.
 */
using System;
using System.Collections.Generic;

using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class GeneratedDataElementAggregator : ReportElementAggregator
	{
		private readonly GeneratedDataAdapterSettings settings;

		protected override IEnumerable<ReportElementProvider> ElementProviders
		{
			get
			{
				// A fresh array of providers is built on every read, but all of them hold the same
				// settings and so the same lazily created generator.
				return new ReportElementProvider[]
						{
							new GeneratedAccountProvider(this.Credential, this.ConnectionInfo, this.settings),
							new GeneratedDimensionProvider(this.Credential, this.ConnectionInfo, this.settings),
							new GeneratedCalendarProvider(this.Credential, this.ConnectionInfo, this.settings),
							new GeneratedContextProvider(this.Credential, this.ConnectionInfo),
							new GeneratedScenarioProvider(this.Credential, this.ConnectionInfo)
						};
			}
		}

		protected override bool DisableParallelProviderProcessing
		{
			get
			{
				// Providers built here draw from that shared generator, so keeping them off
				// parallel processing keeps the order in which they draw from it fixed.
				return true;
			}
		}

		public GeneratedDataElementAggregator(ICredential credential, ConnectionInfo connectionInfo, GeneratedDataAdapterSettings settings)
			: base(credential, connectionInfo)
		{
			if (credential == null)
			{
				throw new ArgumentNullException("credential");
			}

			if (connectionInfo == null)
			{
				throw new ArgumentNullException("connectionInfo");
			}
			
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			this.settings = settings;
		}
	}
}
