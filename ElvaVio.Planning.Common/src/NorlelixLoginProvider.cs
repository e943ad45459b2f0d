/*
 * Supplies the login settings form for Norlelix connections and decides whether a stored
 * connection can log in. The metadata methods describe the fields a user fills in, with their
 * regex and domain checks: client ID, REST API URL and authorization URL, plus an optional data
 * source picker and a shared planning URL. SetConnectionInfo runs those same metadata checks on a
 * connection. When they pass, it points a credential exchanger at the REST API URL and wraps it in
 * a web credential factory, whose login URL becomes this provider's LoginUrl. Data sources exist
 * only when the two-argument constructor is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class NorlelixLoginProvider : WebLoginProvider
    {
        public const string NorlelixBlueColorHex = "#005CB9";
        /// <summary>
        /// Exactly 48 word characters (letters, digits or underscore), matching the field's
        /// MaxLength.
        /// </summary>
        private static readonly Regex clientIdRegex = new Regex(@"^\w{48}$");
        /// <summary>
        /// Accepts paths such as /api/v1/name or /ccx/api/v12/name (version of one to four digits,
        /// then lowercase letters, digits, '-' or '_'), or anything under /wday/opa/.
        /// </summary>
        private static readonly Regex apiUrlPathRegex = new Regex(@"^\/(api|ccx\/api)\/v\d{1,4}\/[a-z0-9-_]+$|^\/(wday\/opa\/.*)$");
        /// <summary>
        /// Accepts a single lowercase segment followed by /authorize, such as
        /// /tenant-name/authorize.
        /// </summary>
        private static readonly Regex authorizationUrlPathRegex = new Regex(@"^\/[a-z0-9-_]+\/authorize$");
        private static readonly Regex protcolAndHostOnlyUrlRegex = new Regex(@"^\w+:\/\/[\w\-@][\w\-.:@]+\/?]*$");
        private static readonly string[] acceptableUrlDomains = new string[] { "norlelix.com", "mynorlelix.com", "norlelix.net", "norlelixeducation.com", "norlelixsuv.com", "megaleo.com", "inday.io" };
        private static readonly LoginDisplay loginDisplay = new LoginDisplay(Resources.NorlelixLoginLabel, NorlelixBlueColorHex, Resources.NorlelixLogo)
        {
            ManageConnectionsTitle = Resources.NorlelixManageConnectionsTitle,
            NewConnectionButtonText = Resources.NorlelixNewConnectionText
        };
        private readonly DataSourceItem defaultDataSource;
        private readonly IEnumerable<DataSourceItem> dataSources;

        /// <summary>
        /// With this constructor dataSources stays null, so the metadata omits the data source
        /// picker and GetCredentialExchanger falls back to a new PlanningCredentialExchanger.
        /// </summary>
        public NorlelixLoginProvider()
        {
            this.HasConnectionPropertyMetadata = true;
            this.LoginPageNavigationErrorMessage = Resources.NorlelixLoginPageNavigationError;
            this.CustomProtocolScheme = "officeconnect";
            this.RedirectsToCustomProtocol = true;
            this.AreMultipleConnectionsSupported = true;
        }

        public NorlelixLoginProvider(DataSourceItem defaultSource, IEnumerable<DataSourceItem> dataSources)
            : this()
        {
            if (dataSources.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(dataSources));
            }

            this.defaultDataSource = defaultSource ?? throw new ArgumentNullException(nameof(defaultSource));
            this.dataSources = dataSources;
        }

        public override string Id => "norlelix";

        public override LoginDisplay LoginDisplay => loginDisplay;

        public override int MinimumBrowserHeight => 670;

        public override int MinimumBrowserWidth => 500;

        public override IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata()
        {
            return this.GetConnectionPropertyMetadata(null);
        }

        public override IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata(ConnectionInfo connectionInfo)
        {
            // Wrapping gives typed access to the Norlelix properties; with no connection every
            // field value below stays null.
            var connection = connectionInfo != null ? new PlanningConnectionInfo(connectionInfo) : null;
            var instructionProperty = new ConnectionPropertyMetadata(Resources.NorlelixConnectionDefinitionInstructionText);
            var clientIdProperty = new TextConnectionPropertyMetadata("NorlelixClientId", Resources.NorlelixClientIdLabel, Resources.NorlelixClientIdDescription)
            {
                DisplayOrder = 2,
                IsRequired = true,
                ValidationRegex = clientIdRegex,
                RegexValidationFailureMessage = Resources.NorlelixClientIdFailedValidationMessage,
                Value = connection?.NorlelixClientId,
                MaxLength = 48
            };

            // Along with the standard URL test, 500 and 401 answers are accepted as verification
            // results, and the URL must also match the path regex and lie in one of the listed
            // domains.
            var restApiUrlProperty = new UrlConnectionPropertyMetadata("NorlelixRestApiUrl", Resources.NorlelixApiUrlLabel, Resources.NorlelixApiUrlDescription)
            {
                DisplayOrder = 3,
                IsRequired = true,
                PerformStandardUrlTest = true,
                AcceptableVerificationStatusCodes = new HttpStatusCode[] { HttpStatusCode.InternalServerError, HttpStatusCode.Unauthorized },
                ValidationRegex = apiUrlPathRegex,
                RegexValidationFailureMessage = Resources.NorlelixRestApiUrlFailedValidationMessage,
                AcceptableDomains = acceptableUrlDomains,
                Value = connection?.NorlelixRestApiUrl?.AbsoluteUri
            };

            var authorizationUrlProperty = new UrlConnectionPropertyMetadata("NorlelixAuthorizationUrl", Resources.NorlelixAuthorizationUrlLabel, Resources.NorlelixAuthorizationUrlDescription)
            {
                DisplayOrder = 4,
                IsRequired = true,
                ValidationRegex = authorizationUrlPathRegex,
                RegexValidationFailureMessage = Resources.NorlelixAuthorizationUrlFailedValidationMessage,
                AcceptableDomains = acceptableUrlDomains,
                Value = connection?.NorlelixAuthorizationUrl?.AbsoluteUri
            };

            // Only the parameterless constructor leaves dataSources unset, so in that case the
            // form has four entries and no picker.
            if (this.dataSources.IsNullOrEmpty())
            {
                return new ConnectionPropertyMetadata[] { instructionProperty, clientIdProperty, restApiUrlProperty, authorizationUrlProperty };
            }

            // The picker comes first and selects the item whose Value equals the connection's
            // DataAdapterId. For example, a DataAdapterId of 3 with no item 3 selects the default
            // source, as does a missing connection.
            var dataSourceProperty = new DataSourceConnectionPropertyMetaData("DataAdapterId", Resources.NorlelixDataSourceLabel, new ListItemCollection<int, string>(this.dataSources))
            {
                DisplayOrder = 1,
                IsRequired = true,
                Value = connection != null ? this.dataSources.FirstOrDefault(i => i.Value == connection.DataAdapterId) ?? this.defaultDataSource : this.defaultDataSource
            };

            return new ConnectionPropertyMetadata[] { instructionProperty, dataSourceProperty, clientIdProperty, restApiUrlProperty, authorizationUrlProperty };
        }

        public override IEnumerable<ConnectionPropertyMetadata> GetCommonConnectionPropertyMetadata(ConnectionInfoCollection connections)
        {
            // With null connections, or no common value, the URL field starts empty.
            var dataSourceUri = connections?.GetCommonProperty(nameof(ConnectionInfo.DataSourceUri));
            return new ConnectionPropertyMetadata[]
            {
                new ConnectionPropertyMetadata(Resources.NorlelixChangeRegionsInstructionText),
                new UrlConnectionPropertyMetadata(nameof(ConnectionInfo.DataSourceUri), Resources.PlanningApiUrlLabel, Resources.PlanningApiUrlDescription, false)
                {
                    DisplayOrder = 1,
                    PerformStandardUrlTest = true,
                    ValidationRegex = protcolAndHostOnlyUrlRegex,
                    RegexValidationFailureMessage = Resources.PlanningApiUrlFailValidationMessage,
                    AcceptableVerificationStatusCodes = new HttpStatusCode[] { HttpStatusCode.InternalServerError, HttpStatusCode.Unauthorized },
                    AcceptableDomains = PlanningConfiguration.ExpectedDomains,
                    Value = dataSourceUri?.Value
                }
            };
        }

        public override void ResetLogin()
        {
            WindowsUtility.EndBrowserSessions();
        }

        public override void SetConnectionInfo(ConnectionInfo connectionInfo)
        {
            base.SetConnectionInfo(connectionInfo);
            if (!(connectionInfo is PlanningConnectionInfo conn))
            {
                throw new ArgumentException($"{nameof(connectionInfo)} should be of type {nameof(PlanningConnectionInfo)}.");
            }

            // A missing or invalid data source URI makes common configuration missing. So does a
            // valid URI outside the expected domains, unless it is the default URI, which is
            // accepted whatever its domain.
            this.IsMissingCommonConfiguration = !conn.IsDataSourceUriValid || (conn.DataSourceUri != null && !conn.IsDefaultDataSourceUri && !WebLoginProvider.IsExpectedDomain(conn.DataSourceUri, PlanningConfiguration.ExpectedDomains));

            // The metadata check comes last. It builds the form for this connection and runs every
            // required field's checks, and inside it HasProperty is read from this provider's
            // ConnectionInfo, not from the argument.
            if (!this.IsMissingCommonConfiguration && conn.NorlelixAuthorizationUrl != null && conn.NorlelixRestApiUrl != null && !string.IsNullOrEmpty(conn.NorlelixClientId) && ConnectionPropertyMetadataIsValid(this, connectionInfo))
            {
                this.CanLogIn = true;
                // The exchanger is chosen by DataAdapterId and gets its token endpoint before the
                // factory is built around it.
                var exchanger = this.GetCredentialExchanger(connectionInfo);
                exchanger.SetRequest(conn.NorlelixRestApiUrl);

                var credFactory = new NorlelixWebCredentialFactory(exchanger, conn.NorlelixAuthorizationUrl, conn.NorlelixClientId);
                this.CredentialFactory = credFactory;
                this.LoginUrl = credFactory.LoginUrl;
            }
            else
            {
                // CredentialFactory and LoginUrl are not cleared here, so values from an earlier
                // successful call remain set.
                this.CanLogIn = false;
            }
        }

        /// <summary>
        /// Fallback order: the data source whose Value matches DataAdapterId, then the default
        /// source, then a new PlanningCredentialExchanger.
        /// </summary>
        private ICredentialExchanger GetCredentialExchanger(ConnectionInfo connectionInfo)
        {
            DataSourceItem dataSourceItem = this.dataSources?.FirstOrDefault(x => x.Value == connectionInfo.DataAdapterId);
            if (dataSourceItem == null)
            {
                if (this.defaultDataSource != null)
                {
                    return this.defaultDataSource.CredentialExchanger;
                }

                return new PlanningCredentialExchanger();
            }

            return dataSourceItem.CredentialExchanger;
        }

        /// <summary>
        /// Only value-bearing fields that are required and present in the provider's ConnectionInfo
        /// are checked. Each check is awaited synchronously. A field whose only findings are
        /// warnings still passes, while any real error returns false at once.
        /// </summary>
        private static bool ConnectionPropertyMetadataIsValid(LoginProvider provider, ConnectionInfo connectionInfo)
        {
            var metadata = provider.GetConnectionPropertyMetadata(connectionInfo)?.OfType<IValueConnectionPropertyMetadata>() ?? Enumerable.Empty<IValueConnectionPropertyMetadata>();
            foreach (var property in metadata)
            {
                if (provider.ConnectionInfo.HasProperty(property.PropertyKey) && property.IsRequired)
                {
                    property.CheckForErrors().Wait();
                    if (property.HasErrors && !property.HasOnlyWarnings)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
