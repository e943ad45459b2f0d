namespace ElvaVio.Planning.Client
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Connection;
    using static Common.Resources;
    using static System.FormattableString;

    /// <summary>
    /// Represents a transport client for communication with the planning application. This acts as the sole connection, through which all communication occurs.
    /// </summary>
    public sealed class PlanningClient : IDataProvider
    {
        /// <summary>
        /// The default length of time to wait before abandoning standard requests.
        /// </summary>
        private static readonly int standardRequestTimeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;

        /// <summary>
        /// The timeout value for long running requests specified in minutes
        /// </summary>
        private static readonly TimeSpan defaultLongRunningRequestTimeout = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Contains the target URI for communicating to with this transport client
        /// </summary>
        private readonly Uri uri;

        /// <summary>
        /// Contains the credentials used for authenticating with the planning model
        /// </summary>
        private readonly ICredential credential;

        /// <summary>
        /// The flag indicating whether to submit the credentials in the headers portion of the HTTP call.
        /// </summary>        
        private readonly bool submitCredentialInHeader;

        /// <summary>
        /// The length of time to wait before abandoning long running requests.
        /// </summary>
        private readonly int longRunningRequestTimeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClient" /> class.
        /// </summary>
        /// <param name="uri">Target URI of the planning model</param>
        /// <param name="credential">Authentication credentials</param>
        /// <param name="submitCredentialInHeader">The flag indicating whether to submit the credentials in the headers portion of the HTTP call.</param>
        /// <param name="overrideTimeout">The override timeout value in milliseconds for long running requests.</param>
        /// <param name="instanceCode">The instance code.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Checked")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Checked")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Checked")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Checked")]
        public PlanningClient(Uri uri, ICredential credential, bool submitCredentialInHeader, int overrideTimeout, string instanceCode)
        {
            this.uri = uri ?? throw new ArgumentNullException("uri");
            this.credential = credential ?? throw new ArgumentNullException("credential");
            this.submitCredentialInHeader = submitCredentialInHeader;
            // A zero or negative override falls back to 30 minutes, which is 1,800,000 ms.
            // Standard requests always use 5 minutes, which is 300,000 ms.
            this.longRunningRequestTimeout = overrideTimeout > 0 ? overrideTimeout : (int)defaultLongRunningRequestTimeout.TotalMilliseconds;
            this.InstanceCode = instanceCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClient" /> class with the default timeout and no instance code.
        /// </summary>
        /// <param name="uri">Target URI of the planning model</param>
        /// <param name="credential">Authentication credentials</param>
        /// <param name="submitCredentialInHeader">The flag indicating whether to submit the credentials in the headers portion of the HTTP call.</param>
        public PlanningClient(Uri uri, ICredential credential, bool submitCredentialInHeader)
            : this(uri, credential, submitCredentialInHeader, 0, null)
        {
        }

        public string InstanceCode { get; set; }

        /// <summary>
        /// Submits a request to the Planning application and returns the result.
        /// </summary>
        /// <typeparam name="TResponse">The expected response type.</typeparam>
        /// <param name="request">The <see cref="Request{TResponse}"/> to send.</param>
        /// <returns>The response object.</returns>
        public TResponse Submit<TResponse>(Request<TResponse> request)
            where TResponse : Response
        {
            try
            {
                // Blocks until the call completes and cannot be cancelled from here, because the
                // token is None.
                return this.SubmitAsync(request, CancellationToken.None).Result;
            }
            catch(AggregateException ex)
            {
                // Flatten collapses nested aggregates so that callers see the first underlying
                // exception type, such as PlanningAuthenticationException, rather than an
                // AggregateException.
                throw ex.Flatten().InnerException;
            }
        }

        /// <summary>
        /// Asynchronously submits a request to the Planning application and returns the result.
        /// </summary>
        /// <typeparam name="TResponse">The expected response type.</typeparam>
        /// <param name="request">The <see cref="Request{TResponse}"/> to send.</param>
        /// <param name="cancellationToken">The wrapped <see cref="CancellationTokenSource"/> which can be (dangerously)
        /// used to forcibly cancel asynchronous calls.</param>
        /// <returns>A task object containing the object to poll for completion. After completion, the task result will
        /// contain the <see cref="Response"/> object.
        /// </returns>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "throw", Justification = "This is the term used in the financial terminology")]
        public async Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken)
            where TResponse : Response
        {
            request.CheckNotNull(nameof(request));

            // The per-call credential lives only for the duration of this request and is disposed
            // afterwards, even when an exception is thrown.
            using (var apiCredentials = new Credential(this.credential, this.InstanceCode))
            {
                var response = await request.Submit(
                    apiCredentials,
                    this.submitCredentialInHeader,
                    this.uri,
                    (request.IsPotentiallyLongRunning ? this.longRunningRequestTimeout : standardRequestTimeout),
                    cancellationToken).ConfigureAwait(false);

                // A null response and a successful response are returned unchanged. A failed
                // response whose messages are all Info, or which has no messages, is also returned
                // without an exception.
                if (response != null && !response.Success)
                {
                    if (response.Messages != null)
                    {
                        // Every branch throws, so only the first non-Info message decides the
                        // exception type. Any later messages are ignored.
                        foreach (var m in response.Messages.Where(m => m.MessageType != MessageType.Info))
                        {
                            switch (m.Key)
                            {
                                case "error-authentication-failure":
                                case "invalid-credentials":
                                    throw new PlanningAuthenticationException(m.Key);
                                case "error-authorization-failure":
                                    throw new PlanningAuthorizationException(m.Key, m.Text);
                                case "illegal-api-version":
                                    throw new PlanningVersionException(m.Key);
                                case "maxSecuredDimFilterCombinationsReached":
                                    var e = new MaxSecuredFiltersExceededException(m.Text, m.Key);
                                    if (!string.IsNullOrEmpty(m.Values))
                                    {
                                        // Values is expected as "dimensions,combinations". For
                                        // example, "3,120" stores SecuredDimensions "3" and
                                        // Combinations "120". With fewer than two parts the
                                        // exception carries no extra data.
                                        var parts = m.Values.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (parts.Length >= 2)
                                        {
                                            e.Data.Add("SecuredDimensions", parts[0]);
                                            e.Data.Add("Combinations", parts[1]);
                                        }
                                    }

                                    throw e;
                                // Key "500" is mapped to a no-model exception carrying the login
                                // error text rather than a generic client exception.
                                case "500":
                                    throw new NoModelException(NorlelixFinanicalLoginAuthenticationError, m.Key);
                                default:
                                    throw new PlanningClientException(m.Key);
                            }
                        }
                    }
                }

                return response;
            }
        }
    }
}
