namespace ElvaVio.Connection
{
    using System;
    using System.Xml.Linq;
#pragma warning disable 618
    using ElvaVio.Common;
#pragma warning restore 618

    /// <summary>
    /// Represents a token-based credential, typically used when connecting to APIs.
    /// </summary>
    public class TokenCredential
        : ICredential
    {
        /// <summary>
        /// The name of the XML attribute that represents the token portion of credential content.
        /// </summary>
        protected const string TokenAttributeName = "token";

        /// <summary>
        /// Gets the name of the XML element that represents an instance
        /// of this class.
        /// </summary>
        public virtual string XmlElementName
        {
            // Virtual so derived credential types persist under their own element name.
            get { return "tokenCredential"; }
        }

        /// <summary>
        /// Gets an indicator of how long the credential is good for before it times out.
        /// </summary>
        public virtual TimeSpan Timeout { get; protected set; }

        /// <summary>
        /// Gets the token.
        /// </summary>
        public string Token { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <c>TokenCredential</c> class.
        /// </summary>
        public TokenCredential()
        { }

        /// <summary>
        /// Initializes a new instance of the <c>TokenCredential</c> class using the specified token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <exception cref="System.ArgumentException">The token is <c>null</c> or empty.</exception>
        public TokenCredential(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                // The exception reports the parameter as "token", the same name as the XML
                // attribute.
                throw new ArgumentException("Value can't be null or empty.", TokenAttributeName);
            }

            this.Token = token;
        }

        /// <summary>
        /// Persists the <c>TokenCredential</c> object to his string representation.
        /// </summary>
        /// <returns>A persisted string representation of this <c>TokenCredential</c>.</returns>
        /// <remarks>A value initialized by a call to the <see cref="TokenCredential.FromString"/> method
        /// should result in the same <c>TokenCredential</c> info as passed in to this method.</remarks>
        public virtual string ToPersistentString()
        {
            var element = new XElement(this.XmlElementName);
            // SetAttributeValue with a null value adds no attribute, so a credential without a
            // token persists as an empty element.
            element.SetAttributeValue(TokenAttributeName, this.Token);

            return element.ToString();
        }

        /// <summary>
        /// Initializes a <c>TokenCredential</c> object from his string representation.
        /// </summary>
        /// <param name="credential">A string version of a <c>TokenCredential</c> object.</param>
        /// <remarks>Use the <see cref="TokenCredential.ToPersistentString"/> method to retrieve a string 
        /// representation of this object.</remarks>
        public virtual void FromString(string credential)
        {
            // Null or empty input leaves the current Token unchanged.
            if (string.IsNullOrEmpty(credential))
            {
                return;
            }

            // The XML made by ToPersistentString is read through FromXmlElement; any other text is
            // taken as the token itself.
            if (credential.StartsWith("<", StringComparison.Ordinal))
            {
                this.FromXmlElement(XElement.Parse(credential));
            }
            else
            {
                this.Token = credential;
            }
        }

        /// <summary>
        /// Initializes a <c>TokenCredential</c> object from his <c>XElement</c> representation.
        /// </summary>
        /// <param name="element">The <c>XElement</c> representation of this object.</param>
        public virtual void FromXmlElement(XElement element)
        {
            // A null element throws, so the null-conditional on the next line never takes effect.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            this.Token = element?.GetAttributeValue(TokenAttributeName);
        }

        /// <summary>
        /// Converts the <c>TokenCredential</c> to an XML element representation.
        /// </summary>
        /// <returns>An XML element representing this <c>TokenCredential</c> object.</returns>
        protected virtual XElement ToXmlElement()
        {
            var element = new XElement(this.XmlElementName);
            // An empty token leaves the attribute out, so the element carries no token attribute.
            if (!string.IsNullOrEmpty(this.Token))
            {
                element.SetAttributeValue(TokenAttributeName, this.Token);
            }

            return element;
        }

        /// <summary>
        /// Checks that the Credential is valid.
        /// </summary>
        /// <returns>A value indicating whether the current credential is valid.</returns>
        public bool IsValid()
        {
            // Only the token is checked. Timeout does not affect validity.
            return !string.IsNullOrEmpty(this.Token);
        }

        /// <summary>
        /// Checks that the provided credential has the same user.
        /// </summary>
        /// <param name="credential">The credential to check for user.</param>
        /// <returns>A value indicating whether the provided credential is for the same user.</returns>
        public virtual bool UserEquals(ICredential credential)
        {
            // This implementation returns false for any input, including null, so two token
            // credentials never count as the same user.
            return false;
        }

        /// <summary>
        /// Updates the provided <see cref="ConnectionInfo"/> object using the current credential.
        /// </summary>
        /// <param name="info">The connection info object.</param>
        /// <remarks>Currently this method performs no operation.</remarks>
        public virtual void UpdateConnectionInfo(ConnectionInfo info)
        {
        }
    }
}
