#nullable enable

using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// This interface is used to exchange valid Norlelix credentials for Adaptive Planning credentials by
    /// sending an Adaptive Planning API call to Norlelix.
    /// </summary>
    public interface INorlelixCredentialExchanger
    {
        /// <summary>
        /// Exchanges valid Norlelix credentials for Adaptive Planning credentials by sending
        /// an Adaptive Planning API call to Norlelix.
        /// </summary>
        /// <param name="tokenType">The token type of the token.</param>
        /// <param name="token">A token that acts as proof of Norlelix authentication.</param>
        /// <returns>A credential for Adapive Planning API calls.</returns>
        ICredential? GetCredential(string tokenType, string token);
    }
}
