namespace ElvaVio.Connection
{
    using System;

    /// <summary>
    /// The exception thrown when a token credential can't be read back from its persisted form.
    /// </summary>
    [Serializable]
    public class TokenCredentialDeserializationException : Exception
    {
        public TokenCredentialDeserializationException() { }
        public TokenCredentialDeserializationException(string message) : base(message) { }
        public TokenCredentialDeserializationException(string message, Exception inner) : base(message, inner) { }
        protected TokenCredentialDeserializationException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
          : base(info, context) { }
    }
}
