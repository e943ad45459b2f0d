using System;
using System.Runtime.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// A label text holds a token that names no known label.
    /// </summary>
    [Serializable]
    public class LabelParsingException : Exception
    {
        /// <summary>
        /// Gets the token (with its braces) that names no known label.
        /// </summary>
        public string LabelId { get; }

        public LabelParsingException(string message, string labelId)
            : base(message)
        {
            LabelId = labelId;
        }

        protected LabelParsingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            LabelId = info.GetString(nameof(LabelId));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(LabelId), LabelId);
        }
    }
}
