// Stand-in for the Windows Installer DTF Session: the installer session a custom action runs in, with its
// properties, its log and its package's Database. The host creates it and sets the properties.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;

    public class Session
    {
        private static readonly Regex PropertyReference = new Regex(@"\[(?<env>%)?(?<name>[A-Za-z_][\w.]*)\]", RegexOptions.CultureInvariant);

        private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly TextWriter log;

        public Session(Database database, TextWriter log)
        {
            this.Database = database ?? throw new ArgumentNullException(nameof(database));
            this.log = log ?? TextWriter.Null;
        }

        public Database Database { get; }

        /// <summary>
        /// A property not set reads as the empty string; setting null or empty removes it.
        /// </summary>
        public string this[string property]
        {
            get
            {
                if (property == null) { throw new ArgumentNullException(nameof(property)); }
                return this.properties.TryGetValue(property, out var value) ? value : string.Empty;
            }

            set
            {
                if (property == null) { throw new ArgumentNullException(nameof(property)); }
                if (string.IsNullOrEmpty(value))
                {
                    this.properties.Remove(property);
                }
                else
                {
                    this.properties[property] = value;
                }
            }
        }

        public void Log(string msg)
        {
            this.log.WriteLine(msg);
        }

        public void Log(string format, params object[] args)
        {
            this.Log(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Replaces each [Property] with the property's value and each [%NAME] with the environment variable.
        /// </summary>
        public string Format(string format)
        {
            if (format == null) { throw new ArgumentNullException(nameof(format)); }

            return PropertyReference.Replace(format, match => match.Groups["env"].Success
                ? Environment.GetEnvironmentVariable(match.Groups["name"].Value) ?? string.Empty
                : this[match.Groups["name"].Value]);
        }
    }
}
