using System;

namespace Jalvono.MAX.Common.Data.Service.Contract
{
     /// <summary>
     /// Class that maintains a message inside of a response header
     /// </summary>
    [Serializable]
    public class Message
    {
        #region Properties

        /// <summary>
        /// Message type of this message
        /// </summary>
        public MessageType Type { get; set; }

        /// <summary>
        /// Description of the message
        /// </summary>
        public string Description { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initialize parameters of response message
        /// </summary>
        /// <param name="type"></param>
        /// <param name="description"></param>
        public Message(MessageType type, string description)
        {
            Type = type;
            Description = description;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Prints the description as it is, empty when null.
            return String.Format("ResponseHeader: MessageType={0}, Description={1}",
                                 Type.ToString(), Description);
        }

        #endregion

        #region Types

        /// <summary>
        /// Enumberated response message types
        /// </summary>
        public enum MessageType
        {
            Info,
            Warning,
            Error,
            /// <summary>
            /// Timing messages exist next to the usual severities.
            /// </summary>
            Timing
        }

        #endregion
    }
}
