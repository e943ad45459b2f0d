using ElvaVio.Common;
using ElvaVio.Connection;
using System;
using System.Globalization;
using System.Net.Http;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// This validator is for financials scenario.
    /// No timeout support since financials use the very same api to login.
    /// </summary>
    internal class FinancialAuthorizationApiResponseValidator : NorlelixAuthorizationApiResponseValidator
    {
        private const string VersionToken = "{version}";
        /// <summary>
        /// When user do not have permission to Adaptive application
        /// </summary>
        protected override string PermissionDeniedErrorMessage => Resources.NorlelixFinanicalLoginAuthenticationError;

        /// <summary>
        /// When the authentication api url is invalid
        /// </summary>
        protected override string NotFoundErrorMessage => Resources.NorlelixFinanicalLoginAuthenticationError;

        /// <summary>
        /// Validate rest response for Financials flow
        /// </summary>
        /// <param name="data"></param>
        protected override void ValidateData(NorlelixTokenApiData data)
        {
            if (data == null) { throw new ArgumentNullException(nameof(data)); }

            // Every check runs and logs before a single throw, so one bad response records all of
            // its missing fields rather than only the first.
            var restParamErrorOccurred = false;

            //the {version} at the end of data.DataSourceUri will be replaced by the financials api version.
            if (string.IsNullOrEmpty(data.DataSourceUri))
            {
                Logger.WriteError("Invalid response: Missing dataSourceUri");
                restParamErrorOccurred = true;
            }
            else if (!data.DataSourceUri.EndsWith(VersionToken, true, CultureInfo.InvariantCulture))
            {
                // The check above ignores case, so a trailing "{VERSION}" also passes.
                Logger.WriteError("Invalid response: Incorrect format for response parameter 'dataSourceUri'");
                restParamErrorOccurred = true;
            }

            //we need user id to determine whether the user has been changed after retrieveng credentials
            if (string.IsNullOrEmpty(data.UserId))
            {
                Logger.WriteError("Invalid response: Missing user id");
                restParamErrorOccurred = true;
            }

            //the session timeout is required
            if (data.SessionTimeout == 0)
            {
                // Zero is read as absent, so a response reporting a zero timeout is rejected.
                Logger.WriteError("Invalid response: Missing session timeout");
                restParamErrorOccurred = true;
            }
            // The user sees one generic message. The specific causes are only in the log.
            if (restParamErrorOccurred) { throw new LoginException(Resources.NorlelixLoginUnexpectedError); }

        }
    }
}
