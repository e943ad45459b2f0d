using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Notification event args.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationEventArgs" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="System.ArgumentException">Value can't be null or empty.;message.</exception>
        public NotificationEventArgs(string message)
        {
            // An empty message is rejected as well as null, so handlers can always show Message.
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(message));
            }

            this.Message = message;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; }
    }
}
