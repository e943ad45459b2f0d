#nullable enable

using System.Globalization;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Validates that an Adaptive Planning API call elvaVioAocToken response doesn't have an error
    /// and the returned token data indicates successful login.
    /// </summary>
    public static class NorlelixTokenApiResponseValidator
    {
        /// <summary>
        /// Matched exactly and case-sensitively against the response error text, so any change in
        /// the server's wording falls through to the default branch.
        /// </summary>
        internal const string PermissionDeniedError = "permission denied";
        internal const string InvalidAccessTokenError = "Invalid access token.";

        /// <summary>
        /// Throws an exception if the Adaptive Planning API call elvaVioAocToken response has an error
        /// and the returned token data doesn't indicate successful login.
        /// </summary>
        /// <param name="response">A Norlelix API response from elvaVioAocToken.</param>
        /// <exception cref="LoginException"/>
        public static void Validate(NorlelixApiResponse<NorlelixTokenApiData>? response)
        {
            if (response == null)
            {
                Logger.WriteError("The Norlelix token API call resulted in a null response.");
                throw new LoginException(Resources.NorlelixLoginUnexpectedError);
            }

            // An error string wins over any token data returned alongside it; data is only
            // examined when no error is set.
            if (!string.IsNullOrEmpty(response.Error))
            {
                switch (response.Error)
                {
                    case PermissionDeniedError:
                        // The user doesn't have permission to envoke the task.
                        Logger.WriteError("User didn't have permission for the Norlelix token API.");
                        // Denied permission is reported to the user as an authentication error,
                        // not as an unexpected one.
                        throw new LoginException(Resources.NorlelixLoginAuthenticationError, response.Error);
                    case InvalidAccessTokenError:
                        // The access token passed doesn't match the OAuth configuration in Norlelix.
                        Logger.WriteError("The access token used to call the Norlelix token API wasn't valid.");
                        // A token that doesn't match the OAuth configuration is shown as an
                        // unexpected error, though the raw error text is still kept on the
                        // exception.
                        throw new LoginException(Resources.NorlelixLoginUnexpectedError, response.Error);
                    default:
                        Logger.WriteError("Unknown error response: " + response.Error);
                        throw new LoginException(Resources.NorlelixLoginUnexpectedError, response.Error);
                }
            }

            // Only the first data entry decides the outcome; any later entries are ignored.
            var tokenData = response.Data?.FirstOrDefault();

            if (tokenData == null)
            {
                Logger.WriteError("The Norlelix token API call resulted in a non-null response, but there was no error and no token data was included.");
                throw new LoginException(Resources.NorlelixLoginUnexpectedError);
            }

            // Success is checked before StatusCode, so the status code only matters on failure.
            if (tokenData.Success)
            {
                // If we got to this point, the token exchange was successful and we can stop validating.
                return;
            }

            // The status code is formatted with the invariant culture so the logged and attached
            // code stays the same in every locale.
            var returnedErrorCode = tokenData.StatusCode.ToString(CultureInfo.InvariantCulture);

            switch (tokenData.StatusCode)
            {
                case 1001: // Timeout
                    Logger.WriteError($"The Norlelix token API returned a timeout error. Error code: {returnedErrorCode}");
                    throw new LoginException(Resources.NorlelixLoginTimeoutError, returnedErrorCode);
                case 1005: // Authentication error
                    Logger.WriteError($"The Norlelix token API returned an authentication error. The user may not be synced with Adaptive (there was no user with a matching WID). Error code: {returnedErrorCode}");
                    throw new LoginException(Resources.NorlelixLoginAuthenticationError, returnedErrorCode);
                case 1010: // Unassigned role error
                    Logger.WriteError($"The user does not have a role assigned in Adaptive Planning. Error code: {returnedErrorCode}");
                    throw new LoginException(Resources.NorlelixLoginUnassignedRoleError, returnedErrorCode);
                default:
                    Logger.WriteError($"An unexpected error occurred. Error code: {returnedErrorCode}");
                    // An unknown status code is placed into the user message with the current
                    // culture, while the attached code stays invariant, e.g. "1099".
                    throw new LoginException(string.Format(CultureInfo.CurrentCulture, Resources.NorlelixLoginUnexpectedErrorWithCode, tokenData.StatusCode), returnedErrorCode);
            }
        }
    }
}
