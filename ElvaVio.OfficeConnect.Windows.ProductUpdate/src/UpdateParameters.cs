namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Security.Permissions;
    using System.Text;

    /// <summary>
    /// The configuration options for customizing update portion of the update process.
    /// </summary>
    [Serializable]
    public class UpdateParameters
    {
        /// <summary>
        /// The URL of the installation location.
        /// </summary>
        private Uri installationUrl;

        /// <summary>
        /// Path to the executable that will be launched after the update has been performed.
        /// </summary>
        private string launchApplicationPath;

        /// <summary>
        /// The folder where the updated application files are found.
        /// </summary>
        private string assemblyFolderPath;

        /// <summary>
        /// Gets or sets the update location URL.
        /// </summary>
        /// <value>
        /// A <see cref="System.Uri"/> that represents where to look for the application
        /// update files.
        /// </value>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uri", Justification = "Uri is the only class that clearly describes the contents of the parameter.")]
        public Uri InstallationUrl
        {
            get
            {
                return this.installationUrl;
            }

            set
            {
                // Null is accepted so the URL can be cleared. ToArray and FromArray are what make
                // it required.
                if (value != null)
                {
                    if (!value.IsAbsoluteUri)
                    {
                        throw new UpdaterArgumentException(Strings.InvalidUrlParameterError, "InstallationUrl");
                    }

                    // Only http, https and file schemes are allowed; anything else is refused at
                    // assignment time.
                    if ((value.Scheme != Uri.UriSchemeHttp) && (value.Scheme != Uri.UriSchemeHttps) && (value.Scheme != Uri.UriSchemeFile))
                    {
                        throw new UpdaterArgumentException(Strings.UrlParameterHasInvalidScheme, "value");
                    }
                }

                this.installationUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the file path to an executable to launch after the
        /// updater process ends.
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> that represents the absolute path to the
        /// program the updater should launch after the process ends, or specify
        /// NULL to skip launching post-update tasks.
        /// </value>
        public string LaunchApplicationPath
        {
            get
            {
                return this.launchApplicationPath;
            }

            set
            {
                if (value != null)
                {
                    // Existence is checked at assignment time only. A file removed later is not
                    // detected here.
                    if (!File.Exists(value))
                    {
                        throw new UpdaterArgumentException(Strings.InvalidFilePathParameter, "value");
                    }
                }

                this.launchApplicationPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the parameters to send to the LaunchApplicationPath executable.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> that contains the command line arguments to pass to the
        /// LaunchApplicationPath executable.
        /// </value>
        public string LaunchApplicationParameters
        {
            get;
            private set;
        }

        /// <summary>
        /// Joins the command line parameters when constructing an update parameter list.
        /// </summary>
        /// <param name="parameters">A string array of parameters to pass to the executable.</param>
        public void SetLaunchApplicationParameters(string[] parameters)
        {
            // An empty array is refused because JoinParameters needs at least one element.
            if (parameters == null || parameters.Length == 0)
            {
                throw new ArgumentException("Array can't be null or empty.", "parameters");
            }

            this.LaunchApplicationParameters = JoinParameters(parameters);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the application update process is
        /// performed silently.
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/> that indicates whether the program is in automated,
        /// silent upgrade mode.  Set to <c>true</c> to perform a silent upgrade;
        /// otherwise <c>false</c>.
        /// </value>
        public bool QuietMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the folder where the updated application files are found.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> that contains the absolute path to the folder where the
        /// updated binaries (and support files) are located.
        /// </value>
        public string AssemblyFolderPath
        {
            get
            {
                return this.assemblyFolderPath;
            }

            set
            {
                if (value != null)
                {
                    // The path must be both absolute and an existing folder. A relative path is
                    // refused even if it resolves to an existing folder.
                    if (!Path.IsPathRooted(value) || !Directory.Exists(value))
                    {
                        throw new UpdaterArgumentException(Strings.InvalidAssemblyFolderError, "value");
                    }
                }

                this.assemblyFolderPath = value;
            }
        }

        /// <summary>
        /// Gets or sets a user-friendly name of the application instance to associate the update process with.
        /// </summary>
        /// <value>
        /// A value that describes the application instance optionally displayed on the UI.
        /// </value>
        public string ApplicationName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the internal representation of the parameters.
        /// </summary>
        /// <returns>Returns a command line string that can be passed to setup.exe.</returns>
        /// <exception cref="UpdaterArgumentException">Required parameter not specified.</exception>
        public string[] ToArray()
        {
            var parameters = new List<string>();

            // Each required value is checked just before it is added. A missing value throws, and
            // no partial array is ever returned.
            if (string.IsNullOrEmpty(this.ApplicationName))
            {
                throw new UpdaterArgumentException(Strings.RequiredParameterNotSpecifiedError, "ApplicationName");
            }

            parameters.Add(CreateParameter(ParameterConstants.ApplicationName, this.ApplicationName));

            if (this.InstallationUrl == null)
            {
                throw new UpdaterArgumentException(Strings.RequiredParameterNotSpecifiedError, "InstallationUrl");
            }

            parameters.Add(CreateParameter(ParameterConstants.InstallationUrl, this.InstallationUrl.ToString()));

            if (string.IsNullOrEmpty(this.AssemblyFolderPath))
            {
                throw new UpdaterArgumentException(Strings.RequiredParameterNotSpecifiedError, "AssemblyFolderPath");
            }

            parameters.Add(CreateParameter(ParameterConstants.AssemblyFolderPath, this.AssemblyFolderPath));

            // Launch parameters are emitted only together with a launch path. Without a path they
            // are dropped.
            if (!string.IsNullOrEmpty(this.LaunchApplicationPath))
            {
                parameters.Add(CreateParameter(ParameterConstants.LaunchApplicationPath, this.LaunchApplicationPath));

                if (!string.IsNullOrEmpty(this.LaunchApplicationParameters))
                {
                    // Passing true avoids quoting the joined string a second time, which would
                    // turn the separate arguments into one.
                    parameters.Add(CreateParameter(ParameterConstants.LaunchApplicationParameters, this.LaunchApplicationParameters, true));
                }
            }

            if (this.QuietMode)
            {
                // A null value produces the bare switch "/SILENT".
                parameters.Add(CreateParameter(ParameterConstants.Silent, null));
            }

            return parameters.ToArray();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateParameters"/> class from the arguments
        /// the process was started with.
        /// </summary>
        /// <param name="parameters">The collection of arguments to use to construct the class.</param>
        /// <returns>An instance of the <see cref="UpdateParameters"/> object populated with the specified parameters.</returns>
        [SuppressMessage(
            "Microsoft.Globalization",
            "CA1308:NormalizeStringsToUppercase",
            Justification = "Using the normalized lower-case string to compare Intune and Access strings in a case-insensitive fashion.")]
        public static UpdateParameters FromArray(string[] parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            var result = new UpdateParameters();
            foreach (var arg in parameters)
            {
                var colonPos = arg.IndexOf(ParameterConstants.ValueDelimiter);
                var paramName = arg.Trim();
                string paramValue = null;

                // colonPos must be greater than zero, so a delimiter in the first position does
                // not split the argument; the whole remainder is then taken as the name.
                if (colonPos > 0)
                {
                    // Starting at index 1 drops the leading parameter specifier without checking
                    // which character it is.
                    paramName = arg.Substring(1, colonPos - 1);
                    paramValue = arg.Substring(colonPos + 1);
                }
                else
                {
                    paramName = arg.Substring(1);
                }

                Uri uri;
                // Names match case-insensitively because the constants are all upper case. Unknown
                // names fall through to the default branch and are ignored. If a name repeats, the
                // last value wins.
                switch (paramName.ToUpperInvariant())
                {
                    case ParameterConstants.InstallationUrl:
                        uri = null;
                        // A switch with no value passes null here, and TryCreate then fails, so a
                        // bare "/INSTALLATIONURL" throws rather than leaving the URL unset.
                        if (!Uri.TryCreate(paramValue, UriKind.Absolute, out uri))
                        {
                            throw new UpdaterArgumentException(Strings.InvalidUrlParameterError, "InstallationUrl");
                        }

                        result.InstallationUrl = uri;
                        break;
                    case ParameterConstants.LaunchApplicationPath:
                        // The value goes through the property setter, so the file must exist on
                        // this machine when parsing runs.
                        result.LaunchApplicationPath = paramValue;
                        break;
                    case ParameterConstants.LaunchApplicationParameters:
                        // The value is stored as received, already in joined and escaped form.
                        // ToArray passes it on without escaping it again.
                        result.LaunchApplicationParameters = paramValue;
                        break;
                    case ParameterConstants.AssemblyFolderPath:
                        if (string.IsNullOrEmpty(paramValue))
                        {
                            throw new UpdaterArgumentException(Strings.InvalidAssemblyFolderError, "AssemblyFolderPath");
                        }

                        // The setter still checks that the path is rooted and that the folder
                        // exists; this check only catches a missing value.
                        result.AssemblyFolderPath = paramValue;
                        break;
                    case ParameterConstants.Silent:
                        result.QuietMode = true;
                        break;

                    case ParameterConstants.ApplicationName:
                        result.ApplicationName = paramValue;
                        break;

                    default:
                        break;
                }
            }

            // These checks run after the loop so arguments can come in any order. Each required
            // value is checked only once, whatever position it appeared in.
            if (result.InstallationUrl == null)
            {
                throw new UpdaterArgumentException(Strings.RequiredParameterNotSpecifiedError, "InstallationUrl");
            }

            if (string.IsNullOrEmpty(result.AssemblyFolderPath))
            {
                throw new UpdaterArgumentException(Strings.RequiredParameterNotSpecifiedError, "AssemblyFolderPath");
            }

            if (string.IsNullOrEmpty(result.ApplicationName))
            {
                throw new UpdaterArgumentException(Strings.RequiredParameterNotSpecifiedError, "ApplicationName");
            }

            return result;
        }

        /// <summary>
        /// Takes an array of parameters and prepares them for appending to another command line
        /// as one string.
        /// </summary>
        /// <param name="content">Unicode character string.</param>
        /// <returns>Prepared parameter string.</returns>
        private static string JoinParameters(string[] content)
        {
            if (content == null || content.Length == 0)
            {
                throw new ArgumentException("Value can't be null or empty.", "content");
            }

            // Capacity is the total length plus 10 characters per element as slack for quotes and
            // escapes. For example, {"a b", "c"} reserves 4 + 20 = 24.
            var sb = new StringBuilder(content.Where(c => c != null).Sum(c => c.Length) + (content.Length * 10));
            for (var i = 0; i < content.Length; i++)
            {
                // A null element escapes to an empty string, which leaves two adjacent separating
                // spaces in the result.
                var escapedPart = EscapeParameterValue(content[i]);
                sb.Append(escapedPart);
                if (i < (content.Length - 1))
                {
                    sb.Append(" ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates a command line parameter consisting of a parameter name and an optional parameter value.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="parameterValue">Parameter value.</param>
        /// <param name="alreadyEscaped">:<c>true</c> if the parameter is already escaped; otherwise <c>false</c>.</param>
        /// <returns>Command line string to append for setup.exe.</returns>
        private static string CreateParameter(string parameterName, string parameterValue, bool alreadyEscaped)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Value can't be null or empty.", "parameterName");
            }

            var result = ParameterConstants.ParameterSpecifier + parameterName;
            // An empty value yields just the specifier and name with no delimiter, e.g. "/SILENT".
            if (!string.IsNullOrEmpty(parameterValue))
            {
                result += ParameterConstants.ValueDelimiter + (alreadyEscaped ? parameterValue : EscapeParameterValue(parameterValue));
            }

            return result;
        }

        private static string CreateParameter(string parameterName, string parameterValue)
        {
            return CreateParameter(parameterName, parameterValue, false);
        }

        /// <summary>
        /// Escapes a command line parameter string to avoid issues with spaces or already escaped quotes.
        /// </summary>
        /// <param name="value">Value to encode.</param>
        /// <returns>Escaped parameter value.</returns>
        private static string EscapeParameterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Quotes are escaped before any wrapping; reversing the order would also escape the
            // wrapping quotes. For example, say "hi" becomes say \"hi\" and is then wrapped as
            // "say \"hi\"".
            if (value.Contains("\""))
            {
                value = value.Replace("\"", "\\\"");
            }

            // Only a space triggers wrapping. Values containing tabs or other whitespace are not
            // quoted.
            if (value.Contains(" "))
            {
                value = "\"" + value + "\"";
            }

            return value;
        }
    }
}
