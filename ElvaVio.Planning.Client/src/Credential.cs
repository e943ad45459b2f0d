namespace ElvaVio.Planning.Client
{
    using System;
    using System.Linq;
    using System.Security;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;
    using ElvaVio.Connection;

    /// <summary>
    /// Contains the credentials for the connection
    /// </summary>
    [XmlRoot("credentials")]
    public sealed class Credential : IXmlSerializable, IDisposable
    {
        /// <summary>
        /// The name of the XML element containing the login name.
        /// </summary>
        private const string LoginAttributeName = "login";

        /// <summary>
        /// The name of the XML element containing the password.
        /// </summary>
        private const string PasswordAttributeName = "password";

        /// <summary>
        /// The name of the XML element containing the locale.
        /// </summary>
        private const string LocaleAttributeName = "locale";

        /// <summary>
        /// The name of the XML element containing the instance code.
        /// </summary>
        private const string InstanceCodeAttributeName = "instanceCode";

        /// <summary>
        /// The name of the XML element containing the ticket.
        /// </summary>
        private const string TicketAttributeName = "ticket";
        
        /// <summary>
        /// The default locale.
        /// </summary>
        private const string DefaultLocale = "en_US";

        /// <summary>
        /// The back-field for the secure password.
        /// </summary>
        private SecureString securePassword;
        
        /// <summary>
        /// A value indicating whether this instance of <see cref="Credential"/> has been disposed.
        /// </summary>
        private bool disposed;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class. A parameterless constructor is required by the XmlSerializer. 
        /// </summary>
        private Credential()
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="logOn">The log on.</param>
        /// <param name="password">The password.</param>
        /// <param name="instanceCode">The instance code.</param>
        /// <param name="locale">The locale.</param>
        public Credential(string logOn, SecureString password, string instanceCode, string locale)
        {
            if (string.IsNullOrEmpty(logOn))
            {
                throw new ArgumentException("Value can't be null or empty.", "logOn");
            }

            if (password == null)
            {
                // The parameter name used in the exception is "password", the same as the
                // constant's value.
                throw new ArgumentNullException(PasswordAttributeName);
            }

            this.Login = logOn;
            // The caller's SecureString is copied, so the caller keeps ownership of its own
            // instance and must still dispose it.
            this.SecurePassword = password.Copy();
            // A null or empty locale falls back to en_US.
            this.Locale = string.IsNullOrEmpty(locale) ? DefaultLocale : locale;
            this.InstanceCode = instanceCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="logOn">The log on.</param>
        /// <param name="password">The password.</param>
        /// <param name="instanceCode">The instance code.</param>
        /// <param name="locale">The locale.</param>
        public Credential(string logOn, string password, string instanceCode, string locale)
        {
            if (string.IsNullOrEmpty(logOn))
            {
                throw new ArgumentException("Value can't be null or empty.", "logOn");
            }
            else if (string.IsNullOrEmpty(password))
            {
                // An empty password is rejected here, but the SecureString overload accepts an
                // empty one.
                throw new ArgumentException("Value can't be null or empty.", PasswordAttributeName);
            }

            this.Login = logOn;
            this.SecurePassword = password.ConvertToSecureString();
            this.Locale = string.IsNullOrEmpty(locale) ? DefaultLocale : locale;
            this.InstanceCode = instanceCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="instanceCode">The instance code.</param>
        public Credential(string instanceCode)
        {
            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException("Value can't be null or empty.", InstanceCodeAttributeName);
            }

            // Ticket-less and login-less; only the instance code is set, and Locale keeps its
            // default from the initializer.
            this.InstanceCode = instanceCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="ticket">The ticket issued by logging into the system.</param>
        /// <param name="instanceCode">The instance code.</param>
        /// <param name="locale">The locale.</param>
        public Credential(string ticket, string instanceCode, string locale)
        {
            if (string.IsNullOrEmpty(ticket))
            {
                throw new ArgumentException("Value can't be null or empty.", TicketAttributeName);
            }

            this.Locale = string.IsNullOrEmpty(locale) ? DefaultLocale : locale;
            this.InstanceCode = instanceCode;
            // A ticket credential has no login or password.
            this.Ticket = ticket;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="ticket">The ticket issued by logging into the system.</param>
        /// <param name="instanceCode">The instance code.</param>
        public Credential(string ticket, string instanceCode)
            : this(ticket, instanceCode, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="logOn">The username</param>
        /// <param name="password">The password</param>
        public Credential(string logOn, SecureString password)
            : this(logOn, password, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="logOn">The username</param>
        /// <param name="password">The password</param>
        /// <param name="instanceCode">The instance code.</param>
        public Credential(string logOn, SecureString password, string instanceCode)
            : this(logOn, password, instanceCode, null)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="instanceCode">The instance code.</param>
        public Credential(ICredential credential, string instanceCode)
            : this(credential, instanceCode, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="instanceCode">The instance code.</param>
        /// <param name="locale">The locale.</param>
        public Credential(ICredential credential, string instanceCode, string locale)
        {
            UserCredential userCredential = credential as UserCredential;
            if (userCredential != null)
            {
                this.Login = userCredential.UserName;
                // The setter disposes any previous SecureString before storing the new one.
                this.SecurePassword = userCredential.Password.ConvertToSecureString();
            }
            else
            {
                TokenCredential tokenCredential = credential as TokenCredential;
                // Any other kind of credential, or a null one, leaves both the login and the
                // ticket null, and does not throw.
                this.Ticket = tokenCredential != null ? tokenCredential.Token : null;
            }

            this.InstanceCode = instanceCode;
            this.Locale = string.IsNullOrEmpty(locale) ? DefaultLocale : locale;
        }

        /// <summary>
        /// Gets the login.
        /// </summary>
        public string Login { get; private set; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public SecureString SecurePassword
        {
            get
            {
                return this.securePassword;
            }

            private set
            {
                // Replacing the value disposes the old one, so this object owns the SecureString
                // stored here.
                if (this.securePassword != null)
                {
                    this.securePassword.Dispose();
                }

                this.securePassword = value;
            }
        }

        /// <summary>
        /// Gets or sets the instance code.
        /// </summary>
        public string InstanceCode { get; set; }

        /// <summary>
        /// Gets the ticket.
        /// </summary>
        public string Ticket { get; private set; }

        /// <summary>
        /// Gets or sets the locale.
        /// </summary>
        public string Locale { get; set; } = DefaultLocale;

        /// <summary>
        /// Method to conform with IXMLReader
        /// </summary>
        /// <returns>Null to confirm with interface</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Assigns value from xml reader
        /// </summary>
        /// <param name="reader">The reader to read value from</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                return;
            }

            // Attributes are read from the current element. Any that are missing become null,
            // including Locale, which loses its en_US default.
            reader.MoveToContent();
            this.Login = reader.GetAttribute(Credential.LoginAttributeName);

            string password;
            password = reader.GetAttribute(Credential.PasswordAttributeName);
            // An empty password attribute is stored as null, not as an empty SecureString.
            this.SecurePassword = string.IsNullOrEmpty(password) ? null : password.ConvertToSecureString();
            this.Locale = reader.GetAttribute(Credential.LocaleAttributeName);
            this.InstanceCode = reader.GetAttribute(Credential.InstanceCodeAttributeName);
            this.Ticket = reader.GetAttribute(Credential.TicketAttributeName);
        }

        /// <summary>
        /// Saves values to xml writer
        /// </summary>
        /// <param name="writer">The xml writer to save value to</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.Login))
            {
                writer.WriteAttributeString(Credential.LoginAttributeName, this.Login);
            }

            string password;
            // Turns the secret into a plain managed string so it can be written as an XML
            // attribute.
            password = this.SecurePassword != null ? this.SecurePassword.ConvertToUnsecureString() : null;

            if (!string.IsNullOrEmpty(password))
            {
                writer.WriteAttributeString(Credential.PasswordAttributeName, password);
            }

            if (!string.IsNullOrEmpty(this.Locale))
            {
                writer.WriteAttributeString(Credential.LocaleAttributeName, this.Locale);
            }

            if (!string.IsNullOrEmpty(this.InstanceCode))
            {
                writer.WriteAttributeString(Credential.InstanceCodeAttributeName, this.InstanceCode);
            }

            if (!string.IsNullOrEmpty(this.Ticket))
            {
                writer.WriteAttributeString(Credential.TicketAttributeName, this.Ticket);
            }
        }

        /// <summary>
        /// Used to clear sensitive information from memory
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }
            else
            {
                if (this.SecurePassword != null)
                {
                    this.SecurePassword.Dispose();
                }

                // Goes through the field rather than the setter, so the disposed value is not
                // disposed a second time.
                this.securePassword = null;
                // Dispose can be called more than once. After it, SecurePassword is null and
                // WriteXml leaves out the password.
                this.disposed = true;
            }
        }
    }
}
