using System.Collections.ObjectModel;

using ElvaVio.Common;

namespace ElvaVio.Connection
{
    /// <summary>
    /// Event args for a ValidatePropertyValue event.
    /// </summary>
    public class ValidatePropertyValueEventArgs : System.EventArgs
    {
        /// <summary>
        /// Stays null until a listener adds a message or reads CustomValidationErrors.
        /// </summary>
        private Collection<ResultMessage> customErrors;

        /// <summary>
        /// Gets the custom validation errors associated with this property.
        /// </summary>
        public Collection<ResultMessage> CustomValidationErrors => 
            customErrors ?? (customErrors = new Collection<ResultMessage>());

        /// <summary>
        /// Reads the field rather than the property, so checking never creates the collection; a
        /// null field yields false.
        /// </summary>
        internal bool HasCustomErrors => customErrors?.Count > 0;

        /// <summary>
        /// Gets the value of the property to validate.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// This class should only be instantiated in the base ValueConnectionPropertyMetadata class.
        /// </summary>
        /// <param name="value"></param>
        public ValidatePropertyValueEventArgs(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Adds a message to the collections of custom errors.
        /// </summary>
        /// <param name="message"></param>
        public void AddError(string message)
        {
            CustomValidationErrors.Add(new ResultMessage(message, ResultMessageType.Error));
        }

        /// <summary>
        /// Adds a message to the collections of custom warnings.
        /// </summary>
        /// <param name="message"></param>
        public void AddWarning(string message)
        {
            // Warnings share the error collection, so a warning alone also makes HasCustomErrors
            // true.
            CustomValidationErrors.Add(new ResultMessage(message, ResultMessageType.Warning));
        }
    }
}
