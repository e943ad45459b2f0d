using ElvaVio.Connection;
using ElvaVio.Common;
using System;
using System.Xml.Linq;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// PlanningTokenCredential supports authentication against ElvaVio token authentication.
    /// </summary>
    public class PlanningTokenCredential : TokenCredential
    {
        /// <summary>
        /// User name
        /// </summary>
        protected const string UserNameAttributeName = "username";
        /// <summary>
        /// Session timeout
        /// </summary>
        protected const string TimeoutAttributeName = "timeout";

        /// <summary>
        /// The xml element name for this credential
        /// </summary>
        public override string XmlElementName => "planningTokenCredential";

        /// <summary>
        /// Token timeout
        /// </summary>
        public override TimeSpan Timeout { get; protected set; }

        /// <summary>
        /// user name from token exchange
        /// </summary>
        public string UserName { get; protected set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PlanningTokenCredential()
        {
            //this constructor is for AIC file parsing only, where the xml element name will be fixed.
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="token">Authentication token from token exchanging</param>
        /// <param name="userName">user name from token exchanging</param>
        /// <param name="timeout">token timeout</param>
        public PlanningTokenCredential(string token, string userName, TimeSpan timeout) : base(token)
        {
            // Token and user name are both required, so the persisted form and UserEquals always
            // have a user to compare.
            if (string.IsNullOrEmpty(token)) { throw new ArgumentException("Value can't be null or empty.", nameof(token)); }
            if (string.IsNullOrEmpty(userName)) { throw new ArgumentException("Value can't be null or empty.", nameof(userName)); }

            UserName = userName;
            Timeout = timeout;
        }

        /// <summary>
        /// Serialize this object to string
        /// </summary>
        /// <returns></returns>
        public override string ToPersistentString()
        {
            var element = ToXmlElement();
            return element.ToString();
        }

        ///<inheritdoc/>
        protected override XElement ToXmlElement()
        {
            var element = base.ToXmlElement();

            // Persist UserName and Timeout if they are present.
            if (!string.IsNullOrEmpty(UserName))
            {
                // The user name is written only when non-empty.
                element.SetAttributeValue(UserNameAttributeName, UserName);
            }
            // The timeout is stored as seconds, so 30 minutes is written as "1800". A zero timeout
            // is left out.
            if (Timeout != default(TimeSpan))
            {
                element.SetAttributeValue(TimeoutAttributeName, Timeout.TotalSeconds);
            }
            return element;
        }
        ///<inheritdoc/>
        public override void FromXmlElement(XElement element)
        {
            if (element == null) { throw new ArgumentNullException(nameof(element)); }

            base.FromXmlElement(element);

            UserName = element?.GetAttributeValue(UserNameAttributeName);
            Timeout = TimeSpan.FromSeconds(element?.GetAttributeValue<double>(TimeoutAttributeName) ?? 0);
        }

        /// <summary>
        /// Build credential from serialized content
        /// </summary>
        /// <param name="credential"></param>
        public override void FromString(string credential)
        {
            // Empty content leaves the credential unchanged instead of throwing.
            if (string.IsNullOrEmpty(credential)) { return; }

            var element = XElement.Parse(credential);
            FromXmlElement(element);
        }

        ///<inheritdoc/>
        public override bool UserEquals(ICredential credential)
        {
            if (credential == null) { throw new ArgumentNullException(nameof(credential)); }

            // User names compare without regard to case. The type test also accepts a
            // FinancialsTokenCredential, which derives from this class. The reverse comparison in
            // FinancialsTokenCredential rejects a planning credential.
            return credential is PlanningTokenCredential targetCredential &&
                targetCredential.UserName.Equals(UserName, StringComparison.OrdinalIgnoreCase);
        }

    }
}
