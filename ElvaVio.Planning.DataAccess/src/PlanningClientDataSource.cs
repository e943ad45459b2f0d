using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Gets data from the planning service.
    /// </summary>
    public class PlanningClientDataSource : IDataSource
    {
        /// <summary>
        /// Every request is sent through this provider; this class adds only argument checks and
        /// sequence mapping.
        /// </summary>
        private readonly IDataProvider dataProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClientDataSource"/> class.
        /// </summary>
        public PlanningClientDataSource(Uri uri, ICredential credential, bool submitCredentialInHeader)
            : this(new PlanningClient(uri, credential, submitCredentialInHeader))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClientDataSource"/> class.
        /// </summary>
        public PlanningClientDataSource(Uri uri, ICredential credential, bool submitCredentialInHeader, int overrideTimeout, string instanceCode)
            : this(new PlanningClient(uri, credential, submitCredentialInHeader, overrideTimeout, instanceCode))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClientDataSource"/> class that sends the credential in
        /// the request body.
        /// </summary>
        public PlanningClientDataSource(Uri uri, ICredential credential, int overrideTimeout, string instanceCode)
            : this(uri, credential, false, overrideTimeout, instanceCode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClientDataSource"/> class.
        /// </summary>
        /// <param name="dataProvider">The data provider.</param>
        public PlanningClientDataSource(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        /// <inheritdoc />
        public TResponse GetResponse<TResponse, TRequest>(TRequest request)
            where TResponse : Response
            where TRequest : Request<TResponse>
        {
            // A null request throws here, before anything is sent to the service.
            return dataProvider.Submit(request ?? throw new ArgumentNullException(nameof(request)));
        }

        /// <inheritdoc />
        public async Task<TResponse> GetResponseAsync<TResponse, TRequest>(TRequest request, CancellationToken cancellationToken)
            where TResponse : Response
            where TRequest : Request<TResponse>
        {
            // Passes the cancellation token to the provider, so it controls the whole round trip.
            return await dataProvider.SubmitAsync(request ?? throw new ArgumentNullException(nameof(request)), cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public SequenceResult GetSequences()
        {
            // Asks the service for the sequence number of every model element in one request.
            var response = dataProvider.Submit(new SequencesRequest());
            var modelElements = response?.ModelElements;

            // The timestamp is taken in UTC after the response arrives, so it marks when the
            // sequences were fetched.
            return new SequenceResult(
                modelElements.Select(e => new SequenceItem(e.EntityType, e.Id, e.SequenceNumber)),
                DateTime.UtcNow);
        }
    }
}
