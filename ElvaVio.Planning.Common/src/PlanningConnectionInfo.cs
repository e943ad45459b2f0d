using System;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// PlanningConnectionInfo provides information about connections to an Adaptive Planning instance.
    /// This information currently consists of a DataSourceUri, a LoginUri, and an opaque connection XML file.
    /// </summary>
    public class PlanningConnectionInfo : ConnectionInfo
    {
        /// <summary>
        /// Initializes a new instance of the PlanningConnectionInfo class.
        /// </summary>
        public PlanningConnectionInfo()
        {
            AssignProperties();
        }

        /// <summary>
        /// Initializes a new instance of the PlanningConnectionInfo class with the specified URLs.
        /// </summary>
        /// <param name="planningUrl">The Adaptive Planning URL, used for retrieving tables of data.</param>
        /// <param name="loginUrl">The Adaptive Planning login URL, used for logging into Adaptive Planning to establish a login session.</param>
        public PlanningConnectionInfo(Uri planningUrl, Uri loginUrl)
            : base(planningUrl)
        {
            if (loginUrl == null)
            {
                throw new ArgumentNullException("loginUrl");
            }
            if (!loginUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("Value must be an absolute URI.", "loginUrl");
            }
            if (loginUrl.Scheme != Uri.UriSchemeHttp && loginUrl.Scheme != Uri.UriSchemeHttps)
            {
                throw new ArgumentException("The URI scheme must be HTTP or HTTPS.", "loginUrl");
            }

            // The URL is also stored as a property so it is read back when the info is rebuilt
            // from its properties. This constructor skips AssignProperties, so
            // IsDataSourceUriValid stays true.
            LoginUrl = loginUrl;
            AddProperty("LoginUrl", loginUrl.AbsoluteUri);
        }

        /// <summary>
        /// Initializes a new instance of the PlanningConnectionInfo class, using the specified connection properties.
        /// </summary>
        /// <param name="properties">A collection of connection properties.</param>
        public PlanningConnectionInfo(ConnectionPropertyCollection properties)
            : base(properties)
        {
            AssignProperties();
        }

        /// <summary>
        /// Initializes a new instance of the PlanningConnectionInfo class, copying the information from the specified ConnectionInfo.
        /// </summary>
        /// <param name="info">A ConnectionInfo to copy information from.</param>
        public PlanningConnectionInfo(ConnectionInfo info)
            : base(info)
        {
            AssignProperties();
        }

        /// <summary>
        /// The URL to the login page of ElvaVio.
        /// </summary>
        public Uri LoginUrl { get; private set; }

        /// <summary>
        /// Whether LoginUrl settings came from the default configuration or were overridden by the client.
        /// </summary>
        public Boolean IsDefaultLoginUrl { get { return this.IsPropertyDefault("LoginUrl"); } }

        /// <summary>
        /// The URL to the Norlelix authorization page.
        /// </summary>
        public Uri NorlelixAuthorizationUrl { get; private set; }

        /// <summary>
        /// The URL to the Norlelix REST API.
        /// </summary>
        public Uri NorlelixRestApiUrl { get; private set; }

        /// <summary>
        /// The Warkday client ID.
        /// </summary>
        public String NorlelixClientId { get; private set; }

        /// <summary>
        /// <para>whether or not the datasource uri specified in the connection info is a valid url that points to an adaptive planning instance.</para>
        /// <para>this will always return true when the PlanningConnectionInfo is value-constructed instead of being created from a connection info</para>
        /// </summary>
        public Boolean IsDataSourceUriValid { get; private set; } = true;

        /// <summary>
        /// Initializes provider specific properties such as Url or NorlelixAuthorizationUrl.
        /// </summary>
        protected override void SyncProperties()
        {
            // The base sync runs first so AssignProperties reads the updated collection.
            base.SyncProperties();
            AssignProperties();
        }

        /// <summary>
        /// Copies recognized properties onto typed members, then fills DataSourceUri and LoginUrl
        /// from PlanningConfiguration when the collection lacks them. Unknown keys are ignored, and
        /// for a repeated key the last one wins.
        /// </summary>
        private void AssignProperties()
        {
            foreach (ConnectionProperty property in Properties)
            {
                switch (property.Key)
                {
                    case "LoginUrl":
                        LoginUrl = GetUri(property.Value);
                        break;
                    case "DataSourceUri":
                        DataSourceUri = PlanningConfiguration.GetRelativeApiUrl(GetUri(property.Value));
                        // A value that yields no URI marks the connection invalid rather than
                        // throwing.
                        IsDataSourceUriValid = DataSourceUri != null;
                        break;
                    case "DataAdapterId":
                        // An unparsable id is skipped and the previous DataAdapterId is kept.
                        if (Int32.TryParse(property.Value, out int dataAdapterId))
                            DataAdapterId = dataAdapterId;
                        break;
                    case "NorlelixClientId":
                        NorlelixClientId = property.Value;
                        break;
                    case "NorlelixAuthorizationUrl":
                        NorlelixAuthorizationUrl = GetUri(property.Value);
                        break;
                    case "NorlelixRestApiUrl":
                        NorlelixRestApiUrl = GetUri(property.Value);
                        break;
                    default:
                        break;
                }
            }

            // If the DataSourceUri or LoginUrl are not found, default to the URLs for the product
            // That are stored in the app.config. Adding them to the property collection stored in the AIC
            // File allows connection info to use these urls regardless of if they are found in the config or not.
            if (!HasProperty("DataSourceUri"))
            {
                // Defaults are added as default and read-only properties, so IsDefaultLoginUrl
                // reports them as configuration values. The login provider exempts those from its
                // domain check.
                Uri defaultDataSourceUri = PlanningConfiguration.Instance.PlanningBaseUrl;
                // The property keeps the raw base URL while DataSourceUri gets the API form,
                // matching how stored values are handled above.
                ConnectionProperty property = new ConnectionProperty("DataSourceUri", defaultDataSourceUri.AbsoluteUri, isDefault: true, isReadOnly: true);
                AddProperty(property);
                DataSourceUri = PlanningConfiguration.GetRelativeApiUrl(defaultDataSourceUri);
            }

            if (!HasProperty("LoginUrl"))
            {
                Uri defaultLoginUri = PlanningConfiguration.Instance.LoginUrl;
                ConnectionProperty property = new ConnectionProperty("LoginUrl", defaultLoginUri.AbsoluteUri, isDefault: true, isReadOnly: true);
                AddProperty(property);
                LoginUrl = defaultLoginUri;
            }
        }
    }
}
