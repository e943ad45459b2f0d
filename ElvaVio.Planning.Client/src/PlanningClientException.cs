using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The base exception for all PlanningClient exceptions.
    /// </summary>
    [Serializable]
    public class PlanningClientException : Exception
    {
        /// <summary>
        /// The error key for authentication error from office connect authentication
        /// </summary>
        public const string OfficeConnectFailedAuthenticationKey = "office-connect-failed-authentication";

        /// <summary>
        /// The error key for no accounts match the specified attributes
        /// </summary>
        public const string NoAccountsMatchAttributesKey = "no-accounts-match-attributes";        

        /// <summary>
        /// The error key for no dimensions match the specified attributes
        /// </summary>
        public const string NoDimsMatchAttributesKey = "no-dims-match-attributes";        

        /// <summary>
        /// The error key for no levels match the specified attributes
        /// </summary>
        public const string NoLevelsMatchAttributesKey = "no-levels-match-attributes";

        /// <summary>
        /// Returns the message key associated with the exception.
        /// </summary>
        public string MessageKey { get; }

        /// <summary>
        /// Constructs a new <see cref="PlanningClientException"/>.
        /// </summary>
        public PlanningClientException() : base() { }
        
        /// <summary>
        /// Constructs a new <see cref="PlanningClientException"/> with the specified message key.
        /// </summary>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public PlanningClientException(string messageKey) : base()
        {
            // IsNullOrEmpty rejects both null and "", so a key set here is never null or empty. A
            // null MessageKey therefore comes only from the parameterless or (message, inner)
            // constructors.
            if (string.IsNullOrEmpty(messageKey))
            {
                // The throw happens inside the constructor, so the caller gets this
                // ArgumentException instead of the exception it meant to create.
                throw new ArgumentException("The message key can't be null or empty.");
            }

            // MessageKey is get-only, so the constructors and deserialization are the only places
            // it is assigned.
            MessageKey = messageKey;
        }

        /// <summary>
        /// Constructs a new <see cref="PlanningClientException"/> with the specified message and message key.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public PlanningClientException(string message, string messageKey) : base(message)
        {
            // Only the key is checked here. The message is passed to Exception unvalidated.
            if (string.IsNullOrEmpty(messageKey))
            {
                throw new ArgumentException("The message key can't be null or empty.");
            }

            MessageKey = messageKey;
        }

        /// <summary>
        /// Constructs a new <see cref="PlanningClientException"/> with the specified message and inner exception.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="inner">The inner exception associated with this exception.</param>
        public PlanningClientException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningClientException"/> from the specified serialization information and streaming context.
        /// </summary>
        /// <param name="info">The serialization information associated with this exception.</param>
        /// <param name="context">The streaming context associated with this exception.</param>
        protected PlanningClientException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The name "MessageKey" must match the one written in GetObjectData. If it is missing,
            // GetString throws SerializationException. A null key that was serialized comes back
            // as null. Derived types chain their serialization constructors to this one, so they
            // all restore the key here.
            MessageKey = info.GetString("MessageKey");
        }

        /// <summary>
        /// Reads an exception from the stream
        /// </summary>
        /// <param name="info">The serialization info to add the exception data to.</param>
        /// <param name="context">The streaming context to add the exception data to.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // This stores Exception's own state, such as the message and inner exception. Without
            // it, only the key would survive a round trip.
            base.GetObjectData(info, context);
            // No derived type overrides GetObjectData, so this is the only place the key is
            // written for every exception in the family.
            info.AddValue("MessageKey", MessageKey);
        }       
    }
}
