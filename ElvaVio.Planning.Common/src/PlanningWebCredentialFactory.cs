/*
 * Builds the browser login URL from a Planning login URL and turns the page body shown after login
 * into a PlanningTokenCredential. The constructor rewrites the URL once.
 * CreateCredential(ICredentialSource) scans the body with a three-way regex for the ticket, user
 * email and session timeout divs, using Get to read whichever named group a match filled. The
 * string overloads rebuild a PlanningTokenCredential from its persisted XML.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

using ElvaVio.Connection;
using ElvaVio.Common;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Used for create credential for planning login
    /// </summary>
    public class PlanningWebCredentialFactory : WebCredentialFactory
    {
        /// <summary>
        /// The group name "ticket" is also the div id that the pattern searches for.
        /// </summary>
        private const string TokenGroup = "ticket";
        private const string UserNameGroup = "user";
        private const string TimeoutGroup = "timeout";

        /// <summary>
        /// web page pattern
        /// </summary>
        private const string Pattern = @"<div*.+?id=""" + TokenGroup + @"""*.+?>(?<" + TokenGroup + @">[^<]*)<\/div>|" +
               @"<div*.+?id=""user_email""*.+?>(?<" + UserNameGroup + @">[^<]*)<\/div>|" +
               @"<div*.+?id=""session_timeout_secs""*.+?>(?<" + TimeoutGroup + @">[^<]*)<\/div>";

        /// <summary>
        /// Url used for login
        /// </summary>
        public PlanningWebCredentialFactory(Uri loginUrl)
        {
            // default(Uri) is null, so this is a null check.
            if (loginUrl == default(Uri)) { throw new ArgumentNullException(nameof(loginUrl)); }

            var uriBuilder = new UriBuilder(loginUrl);
            var queryString = HttpUtility.ParseQueryString(uriBuilder.Query);

            uriBuilder.Path = "app";
            queryString["ra"] = "true";
            queryString["ra_no_logo"] = "true";
            uriBuilder.Query = queryString.ToString();

            base.LoginUrl = uriBuilder.Uri;
        }

        /// <summary>
        /// Create credentials
        /// </summary>
        /// <param name="credentialSource">The source of the credentials</param>
        /// <returns></returns>
        public override ICredential CreateCredential(ICredentialSource credentialSource)
        {
            if (credentialSource == null) { throw new ArgumentNullException(nameof(credentialSource)); }

            var webSource = credentialSource as WebCredentialSource;
            // Sources that are not WebCredentialSource give a null body and so a null credential.
            var body = webSource?.PageBody;

            if (body == null)
            {
                return null;
            }

            string ticket = null;
            string userName = null;
            TimeSpan timeout = default;
            // Each match fills the group of only one alternative. A later match of the same kind
            // overwrites an earlier one, so the last occurrence in the page wins.
            foreach (Match match in Regex.Matches(body, Pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline))
            {
                var ticketGroup = Get(match, TokenGroup);
                if (ticketGroup.success)
                {
                    ticket = ticketGroup.MemberValue.Trim();
                }

                var userGroup = Get(match, UserNameGroup);
                if (userGroup.success)
                {
                    userName = userGroup.MemberValue.Trim();
                }

                var timeoutGroup = Get(match, TimeoutGroup);
                if (timeoutGroup.success)
                {
                    var secondsString = timeoutGroup.MemberValue.Trim();
                    // A timeout that is not an integer is ignored, leaving the earlier value or
                    // zero; "1800" gives 30 minutes.
                    if (int.TryParse(secondsString, out int seconds))
                    {
                        timeout = TimeSpan.FromSeconds(seconds);
                    }
                }
            }
            // The ticket and user name are both required, but the timeout is not, so a credential
            // may carry a zero timeout.
            if (!string.IsNullOrEmpty(ticket) && !string.IsNullOrEmpty(userName))
            {
                return new PlanningTokenCredential(ticket, userName, timeout);
            }

            return null;
        }

        /// <summary>
        /// Create credentials from serialized contents
        /// </summary>
        /// <param name="credentialContent"></param>
        /// <returns></returns>
        public override ICredential CreateCredential(string credentialContent)
        {
            if (string.IsNullOrEmpty(credentialContent)) { throw new ArgumentException("Value can't be null or empty.", nameof(credentialContent)); }

            // This always builds a PlanningTokenCredential, so the persisted XML is read with the
            // Planning attributes only.
            var credential = new PlanningTokenCredential();
            credential.FromString(credentialContent);
            return credential;
        }

        /// <summary>
        /// Create credentials from serialized contents
        /// </summary>
        /// <param name="credentialContent"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public override ICredential CreateCredential(string credentialContent, ConnectionInfo info)
        {
            if (string.IsNullOrEmpty(credentialContent)) { throw new ArgumentException("Value can't be null or empty.", nameof(credentialContent)); }
            if (info == null) { throw new ArgumentNullException(nameof(info)); }

            // info is only checked for null and otherwise ignored.
            return CreateCredential(credentialContent);
        }

        /// <summary>
        /// Returns (false, null) when the match failed. A named group that took no part in this
        /// match reports Success false, which tells the caller the match belongs to another
        /// alternative.
        /// </summary>
        internal static (bool success, string MemberValue) Get(Match match, string name)
        {
            if (match.Success)
            {
                Group group = match.Groups[name];
                if (group != null)
                {
                    return (group.Success, group.Value);
                }
            }

            return default;
        }
    }
}
