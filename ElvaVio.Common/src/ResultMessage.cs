namespace ElvaVio.Common
{
    /// <summary>
    /// The kind of a <see cref="ResultMessage"/>.
    /// </summary>
    public enum ResultMessageType
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Information = Info,
        NameCollision = 4
    }

    /// <summary>
    /// A message produced by an operation, with its type and an optional tag that tells where it
    /// belongs.
    /// </summary>
    public class ResultMessage
    {
        public ResultMessage(string message, ResultMessageType messageType)
            : this(message, messageType, null)
        {
        }

        public ResultMessage(string message, ResultMessageType messageType, IObjectTag tag)
        {
            this.Message = message;
            this.MessageType = messageType;
            this.Tag = tag;
        }

        public string Message { get; }

        public ResultMessageType MessageType { get; }

        public IObjectTag Tag { get; }

        public override string ToString()
        {
            return this.MessageType + ": " + this.Message;
        }
    }
}
