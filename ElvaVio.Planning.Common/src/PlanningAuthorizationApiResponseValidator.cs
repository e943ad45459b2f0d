using System;
using System.Globalization;
using System.Net.Http;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// This class handles plnaning login authentication
    /// </summary>
    internal class PlanningAuthorizationApiResponseValidator : NorlelixAuthorizationApiResponseValidator
    {
        /// <summary>
        /// Error message when user has no permission to Adaptive application
        /// </summary>
        protected override string PermissionDeniedErrorMessage => Resources.NorlelixLoginAuthenticationError;

        /// <summary>
        /// validate data for planning login
        /// </summary>
        /// <param name="data"></param>
        protected override void ValidateData(NorlelixTokenApiData data)
        {
            if (data == null) { throw new ArgumentNullException(nameof(data)); }
            // A successful response needs no further checks. Everything below only maps failure
            // codes to messages.
            if (data.Success) { return; }

            //convert error code to display
            var errorString = data.StatusCode.ToString(CultureInfo.InvariantCulture);

            //handles different error status
            switch (data.StatusCode)
            {
                //timeout error
                case 1001:
                    // The numeric code goes both to the log and into every LoginException, so the
                    // two can be matched. Code 1005 uses the overridable
                    // PermissionDeniedErrorMessage rather than a fixed resource.
                    Logger.WriteError("The Norlelix token API returned a timeout error. Error code: " + errorString);
                    throw new LoginException(Resources.NorlelixLoginTimeoutError, errorString);
                //token missing or token do not match with user id in server
                case 1005:
                    Logger.WriteError("The Norlelix token API returned an authentication error. The user may not be synced with Adaptive (there was no user with a matching WID). Error code: " + errorString);
                    throw new LoginException(PermissionDeniedErrorMessage, errorString);
                //User is synced from Norlelix, but he/she does not have any role in Adaptive
                case 1010:
                    Logger.WriteError("The user does not have a permission assigned in Adaptive Planning. Error code: " + errorString);
                    throw new LoginException(Resources.NorlelixLoginUnassignedRoleError, errorString);
                //Any other internal error, typically the data from API is invalid.
                default:
                    // Unknown codes still end in a LoginException, with the numeric code placed in
                    // the message the user sees.
                    Logger.WriteError("An unexpected error occurred. Error code: " + errorString);
                    throw new LoginException(string.Format(CultureInfo.CurrentCulture, Resources.NorlelixLoginUnexpectedErrorWithCode, data.StatusCode), errorString);
            }
        }
    }
}
