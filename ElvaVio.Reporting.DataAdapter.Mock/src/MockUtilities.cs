/*
 * Holds the adapter's id and name, two one-element sets of sample data instances, and two checks
 * on a connection's data source. The two sets hold the same instance, identity 1 named "North
 * America", and differ only in session timeout. MockDataAdapter picks between them with
 * IsSessionTestConnection, and the providers use both checks to choose which elements to add.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Constants, sample data instances and connection checks for the mock <see cref="DataAdapter"/>.
    /// </summary>
    public static class MockUtilities
    {
        public const string DataAdapterName = "Mock data adapter";
        public const short DataAdapterId = 1;

        /// <summary>
        /// Lazy builds each array once, on first use, and the same array is returned on every later
        /// read.
        /// </summary>
        private static readonly Lazy<IEnumerable<DataInstance>> dataInstances = new Lazy<IEnumerable<DataInstance>>(() =>
            new MockDataInstance[]
            {
                new MockDataInstance(new DataInstanceIdentity(1), "North America", DataAdapterId)
                {
                    // Normal instances time out after 60 minutes.
                    SessionTimeout = TimeSpan.FromMinutes(60)
                },
            });

        private static readonly Lazy<IEnumerable<DataInstance>> sessionTestDataInstances = new Lazy<IEnumerable<DataInstance>>(() =>
            new MockDataInstance[]
            {
                new MockDataInstance(new DataInstanceIdentity(1), "North America", DataAdapterId)
                {
                    // Session test instances time out after 150 ms, so tests can reach a session
                    // timeout quickly.
                    SessionTimeout = TimeSpan.FromMilliseconds(150)
                },
            });

        public static IEnumerable<DataInstance> DataInstances
        {
            get
            {
                return dataInstances.Value;
            }
        }

        public static IEnumerable<DataInstance> SessionTestDataInstances
        {
            get
            {
                return sessionTestDataInstances.Value;
            }
        }

        public static bool IsSessionTestConnection(this ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }

            // A case-insensitive prefix match on the URI text, so any path under that host also
            // counts as a session test connection.
            return connectionInfo.DataSourceUri.ToString().StartsWith("http://Session.Test.Now", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNonUniqueTestConnection(this ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }

            // Same prefix test as above, for the non-unique test data used by
            // MockAccountsProvider.
            return connectionInfo.DataSourceUri.ToString().StartsWith("http://www.nonuniquetype.com", StringComparison.OrdinalIgnoreCase);
        }
    }
}
