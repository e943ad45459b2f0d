using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Connection
{
    /// <summary>
    /// Base class that defines metadata for Connector Package metadata classes.
    /// </summary>    
    public class ValueConnectionPropertyMetadata : ConnectionPropertyMetadata, IValueConnectionPropertyMetadata, INotifyDataErrorInfo, INotifyPropertyChanged
    {
        private string value;

        private bool hasValueChanged;

        /// <summary>
        /// Property description. Must be populated in inherited classes via string literal or resource string.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Event raised when value property changes.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Event that fires whenever the Value property is being Validated.
        /// Users can attach their own custom validation for this property.
        /// Properties with more than trivial validation should consider overriding CheckForErrors() directly.
        /// </summary>
        public event EventHandler<ValidatePropertyValueEventArgs> ValidatePropertyValue;

        /// <summary>
        /// Event raised when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a value indicating whether the property has errors.
        /// </summary>
        public bool HasErrors => errors.Count > 0;

        /// <summary>
        /// Gets a value indicating whether the property has only warnings.
        /// </summary>
        public bool HasOnlyWarnings => errors.Count > 0 && !errors.Any(e => e.MessageType == ResultMessageType.Error);

        /// <summary>
        /// Property value is required.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Property key used by the host application to set the value (used by Input Form XML files).
        /// </summary>
        public string PropertyKey { get; }
        /// <summary>
        /// Value of the property.
        /// A null value indiciates no change, empty string indicates string delete during update.
        /// </summary>
        public string Value
        {
            get
            {
                return value;
            }

            set
            {
                // Remove whitespace from start and end of value
                this.value = value?.Trim();

                // The host application will send a null option to indicate there is no change when updating properties.
                if (this.value != null)
                {
                    hasValueChanged = true;
                    // Only non-null assignments announce a Value change.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                }

                // Once any non-null value has been set, this stays true, so a later null is stored
                // and still revalidated; before that, a null skips validation and raises no
                // events.
                if (hasValueChanged)
                {
                    this.CheckForErrors();
                }
            }
        }

        /// <summary>
        /// Gets the value as the text stored in the connection property.
        /// </summary>
        public virtual string StringValue => this.Value;

        /// <summary>
        /// Returns a value indicating whether the Value is null or empty.
        /// </summary>
        /// <returns>true if the value is null or empty, false otherwise.</returns>
        public virtual bool IsValueNullOrEmpty()
        {
            return string.IsNullOrEmpty(this.Value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueConnectionPropertyMetadata"/> class.
        /// </summary>
        /// <param name="propertyKey">Key of property.</param>
        /// <param name="displayLabel">Label property.</param>
        /// <param name="description">Description of property.</param>
        protected ValueConnectionPropertyMetadata(string propertyKey, string displayLabel, string description)
            : this(propertyKey, displayLabel)
        {
            Description = description;
        }

        /// <summary>
        /// Holds warnings as well as errors, so HasErrors is true even when only warnings are
        /// present.
        /// </summary>
        private readonly List<ResultMessage> errors = new List<ResultMessage>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueConnectionPropertyMetadata"/> class.
        /// </summary>
        /// <param name="propertyKey">Key of property.</param>
        /// <param name="displayLabel">Label property.</param>
        protected ValueConnectionPropertyMetadata(string propertyKey, string displayLabel) : base(displayLabel)
        {
            this.PropertyKey = propertyKey;
        }

        /// <summary>
        /// Adds an error to the error list.
        /// </summary>
        /// <param name="message">string containing error messageType.</param>
        protected void AddError(string message)
        {
            this.errors.Add(new ResultMessage(message, ResultMessageType.Error));
        }

        /// <summary>
        /// Adds a warning to the error list.
        /// </summary>
        /// <param name="message">string containing error message.</param>
        protected void AddWarning(string message)
        {
            this.errors.Add(new ResultMessage(message, ResultMessageType.Warning));
        }

        /// <summary>
        /// This is the core validation method to determine whether the property is valid.
        /// Subclasses should override this if the validation is more complex than defining a validation regex.
        /// by default, if the property is required and empty, it adds an error.
        /// </summary>
        /// <returns>A task to await.</returns>
        public virtual Task CheckForErrors()
        {
            // Clearing first keeps messages from earlier runs from piling up.
            this.ClearErrors();

            // Whitespace-only input was trimmed to empty, so it fails here too, and the pattern
            // check is then skipped.
            if (this.IsRequired && this.IsValueNullOrEmpty())
            {
                this.AddError(Strings.ValueCantBeBlank);
            }
            else if (this is IRegexValidatable validatable)
            {
                // Empty validation text is not tested against the pattern.
                if (!string.IsNullOrEmpty(validatable.ValidationText))
                {
                    // Comparing with false means a null regex counts as passing rather than
                    // failing.
                    if (validatable.ValidationRegex?.IsMatch(validatable.ValidationText) == false)
                    {
                        this.AddError(!string.IsNullOrEmpty(validatable.RegexValidationFailureMessage)
                            ? validatable.RegexValidationFailureMessage
                            : Strings.RegexValidationFailedDefaultMessage);
                    }
                }
            }

            // Listeners run only when the required and pattern checks found nothing, so they never
            // see a blank required value or a pattern mismatch.
            if (!HasErrors)
            {
                var args = new ValidatePropertyValueEventArgs(Value);
                ValidatePropertyValue?.Invoke(this, args);
                if (args.HasCustomErrors)
                {
                    // Listener warnings land here too, so they also make HasErrors true.
                    this.errors.AddRange(args.CustomValidationErrors);
                }
            }

            // Raised on every run, even when the message list is unchanged.
            this.OnErrorsChanged();

            // Return a value to facilitate async tasks in subclasses. Other otherwise unnecessary Task.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears the property errors.
        /// </summary>
        protected void ClearErrors()
        {
            this.errors.Clear();
        }

        /// <summary>
        /// Convenience method for consumer classes of this class to fire property changed methods.
        /// </summary>
        protected void OnErrorsChanged()
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(Value)));
            // An empty property name signals that every property changed, which refreshes
            // HasErrors and HasOnlyWarnings in bound views.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Returns details about the errors.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        /// <returns>List of errors.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // we only have errors on value, so don't bother with property name.
            return this.errors;
        }
    }
}
