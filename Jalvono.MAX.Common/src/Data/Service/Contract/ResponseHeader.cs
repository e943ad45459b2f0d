using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvono.MAX.Common.Data.Service.Contract
{
    /// <summary>
    /// Response header for a response from a server or web service
    /// </summary>
    [Serializable]
    public class ResponseHeader
    {
        #region members
        /// <summary>
        /// whether or not it is true (no errors) or false (an error was incurred in the 
        /// service call)
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// An error code that will be set in case the call fails
        /// </summary>
        public int ErrorCode { get; set; }
        
        /// <summary>
        /// Never null; the Messages setter replaces a null array with an empty list.
        /// </summary>
        private List<Message> messages = new List<Message>();

        /// <summary>
        /// An array of messages in the response, if there happen to be messages.
        /// </summary>
        public Message[] Messages { 
            get
            {
                // Returns a copy, so changing the array does not change the header.
                return messages.ToArray();
            }
            set
            {
                if (null == value)
                {
                    messages = new List<Message>();
                }
                else
                {
                    // Copies the array, so later changes to the caller's array do not reach the
                    // header.
                    messages = new List<Message>(value);
                }
            }
        }
        #endregion

        #region constructors

        /// <summary>
        /// Default
        /// </summary>
        public ResponseHeader()
        {

        }

        /// <summary>
        /// Constructs the object using both a status and an array of 
        /// </summary>
        /// <param name="status"></param>
        /// <param name="messages"></param>
        public ResponseHeader(bool status, Message[] messages)
        {
            Status = status;
            Messages = messages;
        }

        /// <summary>
        /// Response header constructor which uses the error message as a completely formed error message
        /// </summary>
        /// <param name="status"></param>
        /// <param name="errorMessage"> A result of String.Format(errorMessage, args)  </param>
        public ResponseHeader(bool status, string errorMessage)
        {
            Status = status;
            // Adds nothing for a null or empty message, leaving only the status.
            AddErrorMessage(errorMessage);
        }

        /// <summary>
        /// Constructs the object using a status and no messages
        /// </summary>
        /// <param name="status"></param>
        public ResponseHeader(bool status)
        {
            Status = status;
        }

        #endregion

        #region members

        /// <summary>
        /// Adds a message to the list of messages
        /// </summary>
        /// <param name="type"></param>
        /// <param name="description"></param>
        public void AddMessage(Message.MessageType type, string description)
        {
            messages.Add(new Message(type, description));
        }

        /// <summary>
        /// Adds a message given an ErrorInfo object
        /// </summary>
        /// <param name="errorInfo"></param>
        public void AddMessage(ErrorInfo errorInfo)
        {
            if (null != errorInfo)
            {
                // ErrorInfo.ExceptionMsg becomes an Error message; a null errorInfo is ignored
                // with no error.
                messages.Add(new Message(Message.MessageType.Error, errorInfo.ExceptionMsg));
            }
        }

        /// <summary>
        /// Adds an entire message rather than initializing the properties of the message.
        /// </summary>
        /// <param name="message"></param>
        public void AddMessage(Message message)
        {
            if (null == message)
            {
                // Unlike the ErrorInfo overload, null here throws.
                throw new ArgumentException("Message cannot be null");
            }
            messages.Add(message);
        }

        /// <summary>
        /// Helper Method to add an error message
        /// </summary>
        /// <param name="errorMsg"> A result of String.Format(errorMessage, args)  </param>
        public void AddErrorMessage(string errorMsg, params string[] args)
        {
            if (string.IsNullOrEmpty(errorMsg))
            {
                return;
            }

            // Format is applied only with arguments, so a message with literal braces and no args
            // is kept as it is.
            string result = args.Length == 0 ? errorMsg : string.Format(errorMsg, args);

            AddMessage(Message.MessageType.Error, result);
        }

        #endregion

        public string GetFirstMessage()
        {
            Message m = messages.FirstOrDefault();
            if (m != null)
            {
                return m.Description;
            }
            return string.Empty;
        }

        public IEnumerable<Message> GetMessages()
        {
            // Returns the live list; a caller that casts it back can change the header.
            return messages;
        }

        /// <summary>
        /// Override method to ensure that we make a nice formed string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("ResponseHeader: Status=").Append(Status);

            // Uses the array copy from Messages.
            foreach (Message message in Messages)
            {
                sb.Append(", ").Append(message.ToString());
            }
            return sb.ToString();
        }

    }
}
