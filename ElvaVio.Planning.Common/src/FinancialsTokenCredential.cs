using System;
using System.Xml.Linq;

using ElvaVio.Connection;
using ElvaVio.Common;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// FinancialsTokenCredential supports authentication against Financials token authentication.
    /// </summary>
    public class FinancialsTokenCredential : PlanningTokenCredential
    {
        /// <summary>
        /// This credential adds the Financials API URL from the exchange to a planning token
        /// credential. The URL is required both when constructing and when reading back.
        /// </summary>
        private const string DataSourceUriAttributeName = "datasourceuri";

        /// <summary>
        /// Return the xml element name for this credential.
        /// </summary>
        public override string XmlElementName => "financialsTokenCredential";

        /// <summary>
        /// The API URL used for Financials data retrieval.
        /// </summary>
        public Uri DataSourceUri { get; private set; }

        /// <summary>
        /// Initializes a new instance of the FinancialsTokenCredential class without any particular state.
        /// Primarily used in deserialization for AIC files.
        /// </summary>
        public FinancialsTokenCredential()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FinancialsTokenCredential class, with the specified token, username, timeout, and DataSourceUri.
        /// </summary>
        /// <param name="token">The authentication token returned from the token exchange operation.</param>
        /// <param name="userName">The ElvaVio User Name returned from the token exchange operation. Used to determine user equality between credentials.</param>       
        /// <param name="timeout">The timetspan the token is good for.</param>
        /// <param name="dataSourceUri">The URL for API access.</param>
        public FinancialsTokenCredential(string token, string userName, TimeSpan timeout, Uri dataSourceUri) : base(token, userName, timeout)
        {
            if (string.IsNullOrEmpty(token)) { throw new ArgumentException("Value can't be null or empty.", nameof(token)); }
            if (string.IsNullOrEmpty(userName)) { throw new ArgumentException("Value can't be null or empty.", nameof(userName)); }
            if (dataSourceUri == null) { throw new ArgumentNullException(nameof(dataSourceUri)); }

            DataSourceUri = dataSourceUri;
        }

        ///<inheritdoc cref="ICredential.ToPersistentString"/>
        public override string ToPersistentString()
        {
            // DataSourceUri is added only here, not in ToXmlElement, so anything that calls
            // ToXmlElement alone gets an element without it.
            var element = ToXmlElement();

            // Persist DataSourceUri if it is present.
            if (DataSourceUri != null)
            {
                element.SetAttributeValue(DataSourceUriAttributeName, DataSourceUri);
            }
            return element.ToString();
        }

        ///<inheritdoc/>
        public override void FromString(string credential)
        {
            if (string.IsNullOrEmpty(credential)) { return; }

            var element = XElement.Parse(credential);
            FromXmlElement(element);
        }

        ///<inheritdoc/>
        public override void FromXmlElement(XElement element)
        {
            // The base read fills token, user name and timeout first. A missing data source
            // attribute then fails the whole read.
            base.FromXmlElement(element);
            string dataSourceUri = element?.GetAttributeValue(DataSourceUriAttributeName);

            if (string.IsNullOrEmpty(dataSourceUri))
            {
                throw new TokenCredentialDeserializationException("Error deserializing token credential: Missing data source uri");
            }

            DataSourceUri = new Uri(dataSourceUri);
        }

        ///<inheritdoc/>
        public override bool UserEquals(ICredential credential)
        {
            if (credential == null) { throw new ArgumentNullException(nameof(credential)); }

            // Only another FinancialsTokenCredential can match, so a planning credential for the
            // same user counts as a different user.
            return credential is FinancialsTokenCredential targetCredential &&
                targetCredential.UserName.Equals(UserName, StringComparison.OrdinalIgnoreCase);
        }

        ///<inheritdoc/>
        ///<exception cref="ArgumentNullException">Raised if the info provided is null</exception>
        public override void UpdateConnectionInfo(ConnectionInfo info)
        {
            if (info == null) { throw new ArgumentNullException(nameof(info)); }
            // Points the connection at the URL from the token exchange, so later data requests use
            // it.
            info.DataSourceUri = DataSourceUri;
        }
    }
}
