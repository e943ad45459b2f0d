namespace ElvaVio.Connection
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents metadata for a connection property whose value is chosen from a list of items.
    /// </summary>
    /// <typeparam name="TValue">The type of the item values.</typeparam>
    /// <typeparam name="TDisplay">The type of the item display values.</typeparam>
    public class ListConnectionPropertyMetaData<TValue, TDisplay> : ValueConnectionPropertyMetadata<ListItem<TValue, TDisplay>> where TValue : IEquatable<TValue>
    {
        /// <summary>
        /// Stays null when a constructor without items is used. CheckForErrors then skips the list check.
        /// </summary>
        public ListItemCollection<TValue, TDisplay> Items { get; }

        public override string StringValue
        {
            get
            {
                // No selected item gives null. Otherwise the item value's ToString is used, so an
                // int value of 3 becomes "3".
                return this.Value?.Value.ToString();
            }
        }

        /// <summary>
        /// Instantiates an new instance of the <see cref="ListConnectionPropertyMetaData{TValue, TDisplay}"/> class.
        /// </summary>
        /// <param name="propertyKey">The property key</param>
        /// <param name="displayLabel">The display label for this property</param>
        public ListConnectionPropertyMetaData(string propertyKey, string displayLabel)
            : base(
              propertyKey,
              displayLabel) { }

        /// <summary>
        /// Instantiates an new instance of the <see cref="ListConnectionPropertyMetaData{TValue, TDisplay}"/> class.
        /// </summary>
        /// <param name="propertyKey">The property key</param>
        /// <param name="displayLabel">The display label for this property</param>
        /// <param name="description">An extended description for this property</param>
        public ListConnectionPropertyMetaData(string propertyKey, string displayLabel, string description)
            : base(
              propertyKey,
              displayLabel,
              description)
        {
            this.Description = description;
        }

        /// <summary>
        /// Instantiates an new instance of the <see cref="ListConnectionPropertyMetaData{TValue, TDisplay}"/> class.
        /// </summary>
        /// <param name="propertyKey">The property key</param>
        /// <param name="displayLabel">The display label for this property</param>
        /// <param name="items">A list of values which are allowed for this property</param>
        public ListConnectionPropertyMetaData(string propertyKey, string displayLabel, ListItemCollection<TValue, TDisplay> items)
            : this(
              propertyKey,
              displayLabel)
        {
            this.Items = items ?? throw new ArgumentNullException(nameof(items));
        }

        /// <summary>
        /// Instantiates an new instance of the <see cref="ListConnectionPropertyMetaData{TValue, TDisplay}"/> class.
        /// </summary>
        /// <param name="propertyKey">The property key</param>
        /// <param name="displayLabel">The display label for this property</param>
        /// <param name="description">An extended description for this property</param>
        /// <param name="items">A list of values which are allowed for this property</param>
        public ListConnectionPropertyMetaData(string propertyKey, string displayLabel, string description, ListItemCollection<TValue, TDisplay> items)
            : this(
              propertyKey,
              displayLabel,
              description)
        {
            this.Items = items ?? throw new ArgumentNullException(nameof(items));
        }
        
        /// <summary>
        /// Returns a value indicating whether the Value is null or empty.
        /// </summary>
        /// <returns>true if <see cref="Value"/> is null or <see cref="ListItem{TValue, TDisplay}.Value"/> is null, false otherwise.</returns>
        public override bool IsValueNullOrEmpty()
        {
            // For a value type such as int the inner value is never null, so only a missing item
            // counts as empty.
            return this.Value == null || this.Value.Value == null;
        }

        /// <summary>
        /// Checks that the current value is valid and records an error when the value
        /// isn't one of the allowed items.
        /// </summary>
        /// <returns>A completed task.</returns>
        /// <remarks>Validation rules to check include, invalid value or missing required field.</remarks>
        public override Task CheckForErrors()
        {
            base.CheckForErrors();
            // Enumerable.Contains uses ListItem's default equality, so the selected item must be
            // equal to an entry under that equality. A null Value is reported as not in the list.
            if (this.Items != null && !this.Items.Contains(this.Value))
            {
                this.AddError(Strings.ItemNotInList);
            }

            // All checks run synchronously, so the returned task is always already complete.
            return Task.CompletedTask;
        }
    }
}
