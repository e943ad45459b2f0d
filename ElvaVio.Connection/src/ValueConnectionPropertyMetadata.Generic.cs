namespace ElvaVio.Connection
{
    /// <summary>
    /// Base class for connection property metadata whose value is an object of type
    /// <typeparamref name="T"/> rather than text. The text stored in the connection property
    /// is <see cref="StringValue"/>.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public class ValueConnectionPropertyMetadata<T> : ValueConnectionPropertyMetadata
    {
        private T value;

        /// <summary>
        /// Gets or sets the value. Setting it validates the value as a text value is validated.
        /// </summary>
        public new T Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
                // The text form goes through the base setter, which raises the change events and
                // runs CheckForErrors.
                base.Value = this.StringValue;
            }
        }

        /// <summary>
        /// Gets the value as the text stored in the connection property.
        /// </summary>
        public override string StringValue => this.value == null ? null : this.value.ToString();

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueConnectionPropertyMetadata{T}"/> class.
        /// </summary>
        /// <param name="propertyKey">Key of property.</param>
        /// <param name="displayLabel">Label property.</param>
        protected ValueConnectionPropertyMetadata(string propertyKey, string displayLabel)
            : base(propertyKey, displayLabel)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueConnectionPropertyMetadata{T}"/> class.
        /// </summary>
        /// <param name="propertyKey">Key of property.</param>
        /// <param name="displayLabel">Label property.</param>
        /// <param name="description">Description of property.</param>
        protected ValueConnectionPropertyMetadata(string propertyKey, string displayLabel, string description)
            : base(propertyKey, displayLabel, description)
        {
        }

        /// <summary>
        /// Returns a value indicating whether the Value is null.
        /// </summary>
        /// <returns>true if the value is null, false otherwise.</returns>
        public override bool IsValueNullOrEmpty()
        {
            return this.value == null;
        }
    }
}
