namespace ElvaVio.Connection
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Encapsulates the branding a login provider shows in the login windows.
    /// </summary>
    public class LoginDisplay
    {
        /// <summary>
        /// Gets the name of the login provider as shown to the user.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the brand color, as an HTML color string such as "#005CB9".
        /// </summary>
        public string Color { get; }

        /// <summary>
        /// Gets the logo, or <c>null</c> when the provider has none.
        /// </summary>
        public Image Logo { get; }

        /// <summary>
        /// Gets or sets the title of the manage connections window, or <c>null</c> for the default title.
        /// </summary>
        public string ManageConnectionsTitle { get; set; }

        /// <summary>
        /// Gets or sets the text of the new connection button, or <c>null</c> for the default text.
        /// </summary>
        public string NewConnectionButtonText { get; set; }

        /// <summary>
        /// Initializes a new instance of the <c>LoginDisplay</c> class.
        /// </summary>
        /// <param name="displayName">The name of the login provider as shown to the user.</param>
        /// <param name="color">The brand color, as an HTML color string.</param>
        public LoginDisplay(string displayName, string color)
            : this(displayName, color, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <c>LoginDisplay</c> class.
        /// </summary>
        /// <param name="displayName">The name of the login provider as shown to the user.</param>
        /// <param name="color">The brand color, as an HTML color string.</param>
        /// <param name="logo">The logo.</param>
        public LoginDisplay(string displayName, string color, Image logo)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(displayName));
            }

            this.DisplayName = displayName;
            this.Color = color;
            this.Logo = logo;
        }
    }
}
