/*
 * Combines the five mock element providers into one aggregator and fixes the order in which they
 * are called. By default the order is accounts 1, calendar 2, levels 3, dimensions 4 and currency
 * 5. The alternate flag swaps the first pair and the middle pair.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    class MockReportElementAggregator : ReportElementAggregator
    {
        private readonly ReportElementProvider[] elementProviders;

        protected override IEnumerable<ReportElementProvider> ElementProviders => this.elementProviders;

        public MockReportElementAggregator(ICredential credential, ConnectionInfo connectionInfo, bool useAlternateSortOder)
            : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }

            // Worked example with the alternate flag set: calendar is 1, accounts 2, dimensions 3,
            // levels 4, and currency stays 5.
            this.elementProviders = new ReportElementProvider[]
            {
                new MockAccountsProvider(credential, connectionInfo, useAlternateSortOder ? 2 : 1),
                new CalendarProvider(credential, connectionInfo, useAlternateSortOder ? 1 : 2),   
                new LevelsProvider(credential, connectionInfo, useAlternateSortOder ? 4 : 3),
                new DimensionsProvider(credential, connectionInfo, useAlternateSortOder ? 3 : 4),  
                new CurrencyProvider(credential, connectionInfo, 5)
            };
        }
    }
}
