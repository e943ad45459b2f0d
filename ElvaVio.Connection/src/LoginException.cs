namespace ElvaVio.Connection
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The exception thrown when a log on fails. The message is shown to the user; the error
    /// code, when there is one, is the code the login service returned.
    /// </summary>
    [Serializable]
    public class LoginException : Exception
    {
        private const string ErrorCodeName = "ErrorCode";

        /// <summary>
        /// Gets the error code returned by the login service, or <c>null</c>.
        /// </summary>
        public string ErrorCode { get; }

        public LoginException() { }
        public LoginException(string message) : base(message) { }
        public LoginException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Initializes a new instance of the <c>LoginException</c> class with a message and the
        /// error code returned by the login service.
        /// </summary>
        /// <param name="message">The message shown to the user.</param>
        /// <param name="errorCode">The error code returned by the login service.</param>
        public LoginException(string message, string errorCode) : base(message)
        {
            this.ErrorCode = errorCode;
        }

        protected LoginException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
            this.ErrorCode = info.GetString(ErrorCodeName);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(ErrorCodeName, this.ErrorCode);
        }
    }
}
