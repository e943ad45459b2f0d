namespace ElvaVio.Common
{
    /// <summary>
    /// Confirmation event args.
    /// </summary>
    public class ConfirmationEventArgs : NotificationEventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the confirmation was made.
        /// </summary>
        public bool Confirmed { get; set; }

        /// <summary>
        /// Gets a value indicating whether it is a Yes/No confirmation.
        /// </summary>
        public bool IsYesNo { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmationEventArgs" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="isYesNo">if set to <c>true</c> it is a Yes/No confirmation.</param>
        public ConfirmationEventArgs(string message, bool isYesNo)
            : base(message)
        {
            // Only IsYesNo is fixed at construction; Confirmed starts false and is meant to be set
            // by the handler, so the raiser reads it after the event returns.
            IsYesNo = isYesNo;
        }
    }
}
