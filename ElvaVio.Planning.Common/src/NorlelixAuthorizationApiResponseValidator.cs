/*
 * Checks a token API reply before its data is used, logging each failure and turning it into a
 * LoginException. Validate rejects a null reply and maps three known error strings to messages;
 * subclasses choose two of those messages through overridable properties. Any other non-empty
 * error counts as unexpected. A reply with no error must carry at least one data item, and only
 * the first item is handed to the subclass's ValidateData for its own checks.
 */
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    internal abstract class NorlelixAuthorizationApiResponseValidator
    {
        internal const string PermissionDeniedError = "permission denied";
        internal const string InvalidAccessTokenError = "Invalid access token.";
        internal const string NotFoundError = "Not found";

        protected abstract string PermissionDeniedErrorMessage { get; }

        protected abstract void ValidateData(NorlelixTokenApiData data);

        /// <summary>
        /// Subclasses may override this to show a more specific not-found message; by default it is
        /// the generic login error.
        /// </summary>
        protected virtual string NotFoundErrorMessage => Resources.NorlelixLoginUnexpectedError;

        public void Validate(NorlelixApiResponse<NorlelixTokenApiData> response)
        {
            if (response == null)
            {
                Logger.WriteError("The Norlelix token API call resulted in a null response.");
                throw new LoginException(Resources.NorlelixLoginUnexpectedError);
            }

            if (!string.IsNullOrEmpty(response.Error))
            {
                // Matching is exact and case-sensitive, so an error such as "Permission Denied"
                // falls through to the unknown-error branch below.
                switch (response.Error)
                {
                    case PermissionDeniedError:
                        Logger.WriteError("User didn't have permission for the Norlelix token API.");
                        throw new LoginException(this.PermissionDeniedErrorMessage, response.Error);

                    case InvalidAccessTokenError:
                        Logger.WriteError("The access token used to call the Norlelix token API wasn't valid.");
                        throw new LoginException(Resources.NorlelixLoginUnexpectedError, response.Error);

                    case NotFoundError:
                        Logger.WriteError("Not found: User doesn't have access or resource/API doesn't exist.");
                        throw new LoginException(this.NotFoundErrorMessage, response.Error);
                }

                Logger.WriteError("Unknown error response: " + response.Error);
                throw new LoginException(Resources.NorlelixLoginUnexpectedError, response.Error);
            }

            // Only the first item is checked; any further items are ignored here.
            var tokenData = response.Data?.FirstOrDefault();
            if (tokenData == null)
            {
                Logger.WriteError("The Norlelix token API call resulted in a non-null response, but there was no error and no token data was included.");
                throw new LoginException(Resources.NorlelixLoginUnexpectedError);
            }

            this.ValidateData(tokenData);
        }
    }
}
