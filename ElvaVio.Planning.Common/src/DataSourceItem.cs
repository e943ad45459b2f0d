using ElvaVio.Connection;
using System;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// A selectable data source that pairs an id and a label with the exchanger that turns a
    /// sign-in token into a credential for it.
    /// </summary>
    public class DataSourceItem : ListItem<int, string>
    {
        /// <summary>
        /// Credential exchanging by this DataSource
        /// </summary>
        public ICredentialExchanger CredentialExchanger { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Value of DataSource</param>
        /// <param name="display">Label of DataSource</param>
        /// <param name="credentialExchanger">Credential exchanger</param>
        public DataSourceItem(int value, string display, ICredentialExchanger credentialExchanger) : base(value, display)
        {
            // Rejected up front so CredentialExchanger is never null for consumers.
            if (credentialExchanger == null) { throw new ArgumentNullException(nameof(credentialExchanger)); }
            CredentialExchanger = credentialExchanger;
        }
    }

 }
