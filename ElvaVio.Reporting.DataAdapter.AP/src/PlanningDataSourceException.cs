namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using Planning.Client;

    /// <summary>
    /// Custom DataSourceException that contains information from the response.
    /// </summary>
    [Serializable]
    public class PlanningDataSourceException : DataSourceException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningDataSourceException" /> class.
        /// </summary>
        public PlanningDataSourceException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningDataSourceException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PlanningDataSourceException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningDataSourceException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public PlanningDataSourceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningDataSourceException"/> class.
        /// </summary>
        /// <param name="response">The <see cref="Response"/> causing the exception</param>
        public PlanningDataSourceException(Response response)
            : base(ExtractMessages(response))
        {
            // The base constructor has already run ExtractMessages, which turns null into an empty
            // message. This check therefore throws only after that step.
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
        }

        /// <summary>
        /// This constructor restores an instance during serialization, which the [Serializable]
        /// attribute needs.
        /// </summary>
        protected PlanningDataSourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Extracts the message from a Response PlanningDataSourceException and creates a string
        /// </summary>
        /// <param name="response">The response containing messages to extract.</param>
        /// <returns>A string representing the response messages.</returns>
        protected static string ExtractMessages(Response response)
        {
            // A null response gives an empty message, so the base constructor can still run.
            if (response == null)
            {
                return string.Empty;
            }

            return ExtractMessages(response.Messages);
        }

        /// <summary>
        /// Extracts the message from a Response PlanningDataSourceException and creates a string
        /// </summary>
        /// <param name="messages">The messages to extract.</param>
        /// <returns>A string representing the response messages.</returns>
        protected static string ExtractMessages(IEnumerable<Message> messages)
        {
            // Each message adds one line of the form "Message Key: k Description: t" followed by a
            // newline. For example, two messages give two lines, and the text ends with a newline.
            // An empty sequence gives an empty string, and a null sequence makes Aggregate throw.
            var builder = messages.Aggregate(new StringBuilder(), (sb, m) =>
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "Message Key: {0} Description: {1}{2}",
                        m.Key,
                        m.Text,
                        Environment.NewLine));

            return builder.ToString();
        }
    }
}
