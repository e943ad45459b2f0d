using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Represents the current status of the asynchronous operation.
    /// </summary>
    [Serializable]
    public class ProgressStatus
    {
        /// <summary>
        /// Gets or sets the progress status message.
        /// </summary>
        /// <value>
        /// The progress status message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the progress status percentage value.
        /// </summary>
        /// <value>
        /// The progress status percentage value.
        /// </value>
        public int ProgressPercentage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressStatus"/> class.
        /// </summary>
        /// <param name="message">A message reflecting the current progress status.</param>
        public ProgressStatus(string message)
        {
            // No validation is done, so a null message is allowed.
            Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressStatus"/> class.
        /// </summary>
        /// <param name="message">A message reflecting the current progress status.</param>
        /// <param name="percentage">The percent complete of the asynchronous operation that
        /// is pending completion.</param>
        public ProgressStatus(string message, int percentage)
            : this(message)
        {
            // The percentage is stored as given; no 0 to 100 range is enforced.
            ProgressPercentage = percentage;
        }
    }
}
