using System.Configuration;
using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Setting class for the messages pane
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class MessagesSettings
    {
        /// <summary>
        /// Gets or sets if we should display errors in the messages pane.
        /// </summary>
        /// <value>True if we should show errors, false otherwise.</value>
        public bool ShowErrors { get; set; }

        /// <summary>
        /// Gets or sets if we should display warnings in the messages pane.
        /// </summary>
        /// <value>True if we should show warnings, false otherwise.</value>
        public bool ShowWarnings { get; set; }

        /// <summary>
        /// Gets or sets if we should display informational messages in the messages pane.
        /// </summary>
        /// <value>True if we should show information messages, false otherwise.</value>
        public bool ShowInformation { get; set; }

        /// <summary>
        /// Initializes a new instance of the MessagesSettings class for XmlSerialization.
        /// </summary>
        public MessagesSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the MessagesSettings class.
        /// </summary>
        /// <param name="showErrors">True if we should show errors, false otherwise.</param>
        /// <param name="showWarnings">True if we should show warnings, false otherwise.</param>
        /// <param name="showInformation">True if we should show information messages, false otherwise.</param>
        public MessagesSettings(bool showErrors, bool showWarnings, bool showInformation)
        {
            ShowErrors = showErrors;
            ShowWarnings = showWarnings;
            ShowInformation = showInformation;
        }
        /// <summary>
        /// The hash must combine the same fields Equals compares, so that equal settings always
        /// produce equal hash codes when used as dictionary keys or in change checks.
        /// </summary>
        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(ShowErrors, ShowInformation, ShowWarnings);
        }
        public override bool Equals(object obj)
        {
            // Reference equality short-circuits the field comparison, and also makes an instance
            // always equal to itself.
            if (this == obj)
            {
                return true;
            }

            // A null or a non-MessagesSettings argument yields null here and falls through to
            // false.
            MessagesSettings partner = obj as MessagesSettings;

            if (partner != null)
            {
                // Keep these compared fields in step with GetHashCode; adding one here without
                // adding it there breaks hashing.
                return (ShowErrors.Equals(partner.ShowErrors) && ShowInformation.Equals(partner.ShowInformation) && ShowWarnings.Equals(partner.ShowWarnings));
            }

            return false;
        }
    }
}
