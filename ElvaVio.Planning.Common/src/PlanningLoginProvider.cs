/*
 * Decides whether Planning login can start for a given connection and describes the editable
 * Planning URL fields. SetConnectionInfo must receive a PlanningConnectionInfo; it checks that
 * both URLs exist and that any URL the user changed lies in PlanningConfiguration.ExpectedDomains.
 * Only then does it build a PlanningWebCredentialFactory from the login URL and enable login.
 * GetCommonConnectionPropertyMetadata is separate: it turns the properties shared by a set of
 * connections into metadata for the DataSourceUri and LoginUrl fields, validated against the same
 * domain list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class PlanningLoginProvider : WebLoginProvider
    {
        private static readonly LoginDisplay loginDisplay = new LoginDisplay(Resources.PlanningLoginLabel, "#005CB9");

        /// <summary>
        /// Used only as the ValidationRegex of the DataSourceUri field in
        /// GetCommonConnectionPropertyMetadata; the LoginUrl field has no regex check.
        /// </summary>
        private static readonly Regex protcolAndHostOnlyUrlRegex = new Regex(@"^\w+:\/\/[\w\-@][\w\-.:@]+\/?]*$");

        /// <summary>
        /// Initializes a new instance of the PlanningLoginProvider class, which provides connection property metadata.
        /// </summary>
        public PlanningLoginProvider()
        {
            this.HasConnectionPropertyMetadata = true;
        }

        /// <summary>
        /// The list of expected domains.
        /// </summary>
        protected override IEnumerable<String> ExpectedDomains { get { return PlanningConfiguration.ExpectedDomains; } }

        /// <summary>
        /// The Id used to retrieve the connection information.
        /// </summary>
        public override String Id { get { return "planning"; } }

        /// <summary>
        /// The minimum height of the login browser window.
        /// </summary>
        public override Int32 MinimumBrowserHeight
        {
            get { return 330; }
        }

        /// <summary>
        /// The minimum width of the login browser window.
        /// </summary>
        public override Int32 MinimumBrowserWidth
        {
            get { return 410; }
        }

        /// <summary>
        /// Encapsulates the provider's branding.
        /// </summary>
        public override LoginDisplay LoginDisplay
        {
            get { return loginDisplay; }
        }

        /// <summary>
        /// Set the connection info to be used for authentication.
        /// </summary>
        /// <param name="connectionInfo">The ConnectionInfo to set.</param>
        public override void SetConnectionInfo(ConnectionInfo connectionInfo)
        {
            // The base call runs before the type check, so an info of the wrong type still reaches
            // the base class before the ArgumentException is thrown.
            base.SetConnectionInfo(connectionInfo);

            PlanningConnectionInfo info = connectionInfo as PlanningConnectionInfo;
            if (info == null)
            {
                throw new ArgumentException("Value should be of type PlanningConnectionInfo.", "connectionInfo");
            }

            // Configuration counts as missing if either URL is null, or if a URL the user set (not
            // the configured default) is outside the expected domains. Default URLs skip the
            // domain check. For example, a user-entered LoginUrl on a host not in the list makes
            // this true, and CanLogIn becomes false.
            this.IsMissingCommonConfiguration = info.LoginUrl == null ||
                info.DataSourceUri == null ||
                (!info.IsDefaultLoginUrl && !this.IsExpectedDomain(info.LoginUrl)) ||
                (!info.IsDefaultDataSourceUri && !this.IsExpectedDomain(info.DataSourceUri));

            if (!this.IsMissingCommonConfiguration)
            {
                PlanningWebCredentialFactory factory = new PlanningWebCredentialFactory(info.LoginUrl);
                this.CredentialFactory = factory;
                // The provider takes the factory's rewritten URL (path "app" plus its query
                // flags), not the raw info.LoginUrl.
                this.LoginUrl = factory.LoginUrl;
                this.CanLogIn = true;
            }
            else
            {
                this.CanLogIn = false;
            }
        }

        /// <summary>
        /// With null connections both values are null, so the fields start empty. DataSourceUri is
        /// shown first (DisplayOrder 1) and LoginUrl second. For both URL tests, 500 and 401
        /// responses are listed as acceptable verification statuses, next to any domain check.
        /// </summary>
        public override IEnumerable<ConnectionPropertyMetadata> GetCommonConnectionPropertyMetadata(ConnectionInfoCollection connections)
        {
            ConnectionProperty dataSourceUriProperty = connections?.GetCommonProperty("DataSourceUri");
            ConnectionProperty loginUrlProperty = connections?.GetCommonProperty("LoginUrl");

            return new ConnectionPropertyMetadata[]
            {
                new ConnectionPropertyMetadata(Resources.PlanningChangeRegionsInstructionText),
                new UrlConnectionPropertyMetadata("DataSourceUri", Resources.PlanningApiUrlLabel, Resources.PlanningApiUrlDescription, false)
                {
                    DisplayOrder = 1,
                    PerformStandardUrlTest = true,
                    ValidationRegex = protcolAndHostOnlyUrlRegex,
                    RegexValidationFailureMessage = Resources.PlanningApiUrlFailValidationMessage,
                    AcceptableVerificationStatusCodes = new[]
                    {
                        HttpStatusCode.InternalServerError,
                        HttpStatusCode.Unauthorized
                    },
                    AcceptableDomains = ExpectedDomains,
                    Value = dataSourceUriProperty?.Value
                },
                new UrlConnectionPropertyMetadata("LoginUrl", Resources.PlanningAuthenticationUrlLabel, Resources.PlanningAuthenticationUrlDescription)
                {
                    DisplayOrder = 2,
                    PerformStandardUrlTest = true,
                    AcceptableVerificationStatusCodes = new[]
                    {
                        HttpStatusCode.InternalServerError,
                        HttpStatusCode.Unauthorized
                    },
                    AcceptableDomains = ExpectedDomains,
                    Value = loginUrlProperty?.Value
                }
            };
        }
    }
}
