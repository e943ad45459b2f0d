using System;
using System.Diagnostics.Tracing;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// This class is used to write event trace logs for the ElvaVio.Reporting.DataAdapter.
    /// </summary>
    [EventSource(Name = EventSourceName)]
    public class DataAdapterEventSource : EventSource
    {
        /// <summary>
        /// Gets a static instance of this class.
        /// </summary>
        public static DataAdapterEventSource Log
        {
            get
            {
                // Lazy creates the single event source on first use in a thread-safe way, because
                // registering a second source with the same name would conflict.
                return DataAdapterEventSource.instance.Value;
            }
        }

        /// <summary>
        /// Event source name.
        /// </summary>
        private const string EventSourceName = "ElvaVio.Reporting.DataAdapter";

        /// <summary>
        /// A static instance of the DataAdapterEventSource class.
        /// </summary>
        private static Lazy<DataAdapterEventSource> instance = new Lazy<DataAdapterEventSource>(() => {
            return new DataAdapterEventSource();
        });

        /// <summary>
        /// Initializes an instance of the DataAdapterEventSource class.
        /// </summary>
        private DataAdapterEventSource()
        {
        }

        /// <summary>
        /// Logs wall clock time when request is created.
        /// </summary>
        /// <param name="requestProperties">Request properties.</param>
        [NonEvent]
        public void RequestCreationStarted(RequestProperties requestProperties)
        {
            // The NonEvent overloads only unpack RequestProperties into the event overload below;
            // a null argument is rejected before any field is read.
            if (requestProperties == null)
            {
                throw new ArgumentNullException("requestProperties");
            }

            // Overload resolution picks the Guid, Guid, string event method, so the argument order
            // must match event 1's signature.
            this.RequestCreationStarted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs wall clock time when request creation is done.
        /// </summary>
        /// <param name="requestProperties">Request properties.</param>
        [NonEvent]
        public void RequestCreationCompleted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException("requestProperties");
            }

            this.RequestCreationCompleted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs wall clock time when request is being submitted.
        /// </summary>
        /// <param name="requestProperties">Request properties.</param>
        [NonEvent]
        public void RequestSubmissionStarted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException("requestProperties");
            }

            this.RequestSubmissionStarted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs wall clock time when request submission is completed.
        /// </summary>
        /// <param name="requestProperties">Request properties.</param>
        [NonEvent]
        public void RequestSubmissionCompleted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException("requestProperties");
            }

            this.RequestSubmissionCompleted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs wall clock time when response processing is started.
        /// </summary>
        /// <param name="requestProperties">Request properties.</param>
        [NonEvent]
        public void ResponseProcessingStarted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException("requestProperties");
            }

            this.ResponseProcessingStarted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs wall clock time when response processing is completed.
        /// </summary>
        /// <param name="requestProperties">Request properties.</param>
        [NonEvent]
        public void ResponseProcessingCompleted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException("requestProperties");
            }

            this.ResponseProcessingCompleted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Event for when a request creation started.
        /// </summary>
        /// <param name="id">The correlation ID</param>
        /// <param name="requestId">The ID of the request.</param>
        /// <param name="requestName">The name of the request.</param>
        [Event(1, Message = "Request creation started for request {0}")]
        public void RequestCreationStarted(Guid id, Guid requestId, string requestName)
        {
            // The event id passed to WriteEvent must equal the number in the Event attribute, and
            // the argument order must match the parameters, or the event manifest and payload
            // disagree.
            this.WriteEvent(1, id, requestId, requestName);
        }

        /// <summary>
        /// Event for when a request creation is completed.
        /// </summary>
        /// <param name="id">The correlation ID</param>
        /// <param name="requestId">The ID of the request.</param>
        /// <param name="requestName">The name of the request.</param>
        [Event(2, Message = "Request creation completed for request {0}")]
        public void RequestCreationCompleted(Guid id, Guid requestId, string requestName)
        {
            // The id here must stay 2 to match the attribute; reusing or reordering ids breaks
            // consumers that decode events by number.
            this.WriteEvent(2, id, requestId, requestName);
        }

        /// <summary>
        /// Event for when a request submission started.
        /// </summary>
        /// <param name="id">The correlation ID</param>
        /// <param name="requestId">The ID of the request.</param>
        /// <param name="requestName">The name of the request.</param>
        [Event(3, Message = "Request submission started for request {0}")]
        public void RequestSubmissionStarted(Guid id, Guid requestId, string requestName)
        {
            // Event 3 marks submission start and pairs with event 4 to measure submission time.
            this.WriteEvent(3, id, requestId, requestName);
        }

        /// <summary>
        /// Event for when a request submission is completed.
        /// </summary>
        /// <param name="id">The correlation ID</param>
        /// <param name="requestId">The ID of the request.</param>
        /// <param name="requestName">The name of the request.</param>
        [Event(4, Message = "Request submission completed for request {0}")]
        public void RequestSubmissionCompleted(Guid id, Guid requestId, string requestName)
        {
            // The duration of submission is read as the gap between events 3 and 4 for the same
            // request id.
            this.WriteEvent(4, id, requestId, requestName);
        }

        /// <summary>
        /// Event for when a response processing started.
        /// </summary>
        /// <param name="id">The correlation ID</param>
        /// <param name="requestId">The ID of the request.</param>
        /// <param name="requestName">The name of the request.</param>
        [Event(5, Message = "Response processing started for request {0}")]
        public void ResponseProcessingStarted(Guid id, Guid requestId, string requestName)
        {
            // Events 5 and 6 bracket response processing, matched by request id.
            this.WriteEvent(5, id, requestId, requestName);
        }

        /// <summary>
        /// Event for when a response processing is completed.
        /// </summary>
        /// <param name="id">The correlation ID</param>
        /// <param name="requestId">The ID of the request.</param>
        /// <param name="requestName">The name of the request.</param>
        [Event(6, Message = "Response processing completed for request {0}")]
        public void ResponseProcessingCompleted(Guid id, Guid requestId, string requestName)
        {
            // The message template formats only the first payload field, the correlation id,
            // although it is worded as the request.
            this.WriteEvent(6, id, requestId, requestName);
        }

        /// <summary>
        /// Disposes of the DataAdapterEventSource static instance if it was ever created.
        /// </summary>
        public static void DisposeIfCreated()
        {
            // The IsValueCreated check avoids creating the source only to dispose it; after
            // disposal, Log still returns the disposed instance.
            if (DataAdapterEventSource.instance.IsValueCreated)
            {
                DataAdapterEventSource.instance.Value.Dispose();
            }
        }
    }
}
