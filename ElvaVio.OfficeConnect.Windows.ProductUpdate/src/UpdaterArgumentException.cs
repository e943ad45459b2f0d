namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    using System;
    using System.Globalization;
    using System.Security.Permissions;
    using System.Runtime.Serialization;

    /// <summary>
    /// Invalid argument exception for the production update library.
    /// </summary>
    [Serializable]
    public class UpdaterArgumentException : Exception
    {
        /// <summary>
        /// The parameter name.
        /// </summary>
        private string parameterName;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterArgumentException"/> class.
        /// </summary>
        public UpdaterArgumentException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterArgumentException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public UpdaterArgumentException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterArgumentException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public UpdaterArgumentException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterArgumentException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        public UpdaterArgumentException(string message, string parameterName)
            : base(message)
        {
            this.parameterName = parameterName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterArgumentException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="inner">The inner.</param>
        public UpdaterArgumentException(string message, string parameterName, Exception inner)
            : base(message, inner)
        {
            this.parameterName = parameterName;
        }

        /// <summary>
        /// The message.
        /// </summary>
        public override string Message
        {
            get
            {
                // Without a parameter name, the base message is returned unchanged.
                if (string.IsNullOrEmpty(this.parameterName))
                {
                    return base.Message;
                }

                // The format string receives the base message as argument 0 and the parameter name
                // as argument 1.
                return string.Format(
                    CultureInfo.CurrentCulture,
                    Strings.UpdaterArgumentExceptionMessageFormat,
                    base.Message,
                    this.parameterName);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterArgumentException" /> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected UpdaterArgumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The "parameterName" key must match the one written in GetObjectData, or
            // deserialization will fail to find the stored name. A null name round-trips as null.
            this.parameterName = info.GetString("parameterName");
        }

        /// <summary>
        /// Sets the combiner object with parent information and additional exception information.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first so the inherited exception state is stored alongside
            // the extra field.
            base.GetObjectData(info, context);
            // The value is stored with an explicit string type so a null name is still written
            // under the key the serialization constructor reads.
            info.AddValue("parameterName", this.parameterName, typeof(string));
        }
    }
}
