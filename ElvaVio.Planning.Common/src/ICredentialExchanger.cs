using System;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// A credential exchanger that is told the address of its token API before it exchanges a
    /// sign-in token for a credential (see DataSourceItem and NorlelixLoginProvider).
    /// </summary>
    public interface ICredentialExchanger : INorlelixCredentialExchanger
    {
        /// <summary>
        /// Builds the token API request against the given base API URL.
        /// </summary>
        /// <param name="uri">The base API URL of the user's account.</param>
        void SetRequest(Uri uri);
    }
}
