/*
 * Base for every API call. A derived class names its method and adds its own elements, and this
 * class serializes the whole object as XML, posts it over HTTP and deserializes the reply into
 * TResponse. Submit either hands the request to an IDataProvider or does the HTTP exchange itself;
 * the synchronous overload blocks on the asynchronous one. Both paths run Validate first.
 * ReadHeader and WriteHeader let derived classes with hand-written XML handle the shared
 * callerName, method and credentials parts.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public abstract class Request<TResponse> where TResponse : Response
    {
        private const string CallerNameAttributeName = "callerName";
        private const string MethodNameAttributeName = "method";
        private const string CredentialElementName = "credentials";
        private const string Bearer = "Bearer";

        protected abstract string InternalMethodName { get; }

        [XmlAttribute("callerName")]
        public virtual string? CallerName { get; set; } = "OfficeConnect";

        public virtual void Validate()
        {
            if (string.IsNullOrEmpty(CallerName))
            {
                throw new ValidationException("Request Caller Name is required.");
            }
            if (string.IsNullOrEmpty(MethodName))
            {
                throw new ValidationException("Request Method Name is required.");
            }
        }

        [XmlIgnore]
        public virtual bool IsPotentiallyLongRunning { get; }

        [XmlElement("credentials")]
        public Credential? Credential { get; set; }

        /// <summary>
        /// XmlSerializer skips get-only properties like this one, so the setter lets the attribute
        /// round-trip. It stores nothing and only checks that an incoming value matches
        /// InternalMethodName exactly. For example, "exportLevels" on a LevelRequest is accepted,
        /// while any other value, null or empty throws.
        /// </summary>
        [XmlAttribute("method")]
        public string MethodName
        {
            get { return InternalMethodName; }
            set
            {
                if (string.IsNullOrEmpty(value) || !string.Equals(InternalMethodName, value, StringComparison.Ordinal))
                {
                    throw new ValidationException("Method Name must equal the internal method name.");
                }
            }
        }

        public TResponse Submit(IDataProvider provider)
        {
            // Validation runs before the provider check, so an invalid request fails with
            // ValidationException even when provider is null.
            Validate();

            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }
            return provider.Submit<TResponse>(this);
        }

        public TResponse? Submit(Credential credential, bool submitCredentialInHeader, Uri uri, int timeout)
        {
            // Blocks on the async overload without cancellation, so failures surface wrapped in an
            // AggregateException from Result.
            return Submit(credential, submitCredentialInHeader, uri, timeout, CancellationToken.None).Result;
        }

        public virtual async Task<TResponse> Submit(Credential credential, bool submitCredentialInHeader, Uri uri, int timeout, CancellationToken cancellationToken)
        {
            Validate();

            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "text/xml;charset=UTF-8";
            // A positive value is taken as milliseconds; zero or negative keeps HttpWebRequest's
            // default.
            if (timeout > 0)
            {
                request.Timeout = timeout;
            }

            // In header mode the ticket travels as a Bearer token, and the body keeps at most a
            // Credential built from the instance code. Otherwise the full credential goes in the
            // body. Either way, this request's Credential property is overwritten.
            if (submitCredentialInHeader)
            {
                request.Headers.Add(HttpRequestHeader.Authorization, Bearer + " " + credential.Ticket);

                this.Credential = !string.IsNullOrEmpty(credential.InstanceCode)
                                ? new Credential(credential.InstanceCode)
                                : null;
            }
            else
            {
                this.Credential = credential;
            }

            using (var requestStream = request.GetRequestStream())
            {
                // Serializing with the runtime type picks up the derived class's root name and
                // members, and the stream is closed before a response is requested.
                var serializer = new XmlSerializer(GetType());
                serializer.Serialize(requestStream, this);
            }

            var tokenRegistration = default(CancellationTokenRegistration);

            void HandleWebException(WebException ex)
            {
                // Only an abort caused by this token becomes OperationCanceledException; any other
                // WebException returns from here and is rethrown unchanged by the caller.
                if (ex.Status == WebExceptionStatus.RequestCanceled
                 && cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(ex.Message, ex, cancellationToken);
                }
            }

            try
            {
                var usingCancellationToken = cancellationToken.CanBeCanceled;

                if (usingCancellationToken)
                {
                    // Cancelling the token aborts the web request, which makes the pending
                    // response call fail with RequestCanceled.
                    tokenRegistration = cancellationToken.Register(
                        state: request,
                        callback: r => ((WebRequest)r).Abort(),
                        useSynchronizationContext: false);
                }

                try
                {
                    // The asynchronous call is used only when cancellation is possible; otherwise
                    // GetResponse blocks the calling thread.
                    using var response = usingCancellationToken
                        ? await request.GetResponseAsync().ConfigureAwait(false)
                        : request.GetResponse();

                    using var responseStream = response.GetResponseStream();
                    var deserializer = new XmlSerializer(typeof(TResponse));
                    try
                    {
                        return (TResponse)deserializer.Deserialize(responseStream);
                    }
                    catch (InvalidOperationException ex) when (ex.InnerException is WebException webEx)
                    {
                        HandleWebException(webEx);
                        throw;
                    }
                }
                catch (WebException ex)
                {
                    HandleWebException(ex);
                    throw;
                }
            }
            finally
            {
                // Disposing a default registration is a no-op, so this runs whether or not a
                // callback was registered.
                tokenRegistration.Dispose();
            }
        }

        protected void ReadHeader(XmlReader reader)
        {
            _ = reader ?? throw new ArgumentNullException(nameof(reader));

            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            CallerName = reader.GetAttribute(CallerNameAttributeName);
            // The MethodName setter checks the value, so a call document for another method throws
            // here.
            MethodName = reader.GetAttribute(MethodNameAttributeName);
            _ = reader.Read();

            // A credentials element right after the start tag is only stepped over at its start
            // tag; its contents are not loaded into Credential.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName
                    .Equals(CredentialElementName,
                            StringComparison.OrdinalIgnoreCase))
            {
                _ = reader.Read();
            }
        }

        protected void WriteHeader(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            // Attributes must precede any content in an XmlWriter, so this has to run before a
            // derived class writes its own elements.
            writer.WriteAttributeString(CallerNameAttributeName, CallerName);
            writer.WriteAttributeString(MethodNameAttributeName, MethodName);
            if (Credential != null)
            {
                writer.WriteStartElement(CredentialElementName);
                Credential.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
