using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ElvaVio.Common;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// The PlanningConfiguration provides the PlanningBaseUrl and LoginUrl URLs from the application configuration.
    /// These URLs have two configuration sources, and they are used in the following priority order:
    /// 1) Override entries in the registry. Instead of being hardcoded in the app installer, the URLs are read from registry values each time the app is run.
    ///    The registry key is the value of the "RegistryKeyLocation" application setting.
    ///    The key entries themselves (all of which are strings) are:
    ///    - AdaptivePlanningUrl
    ///    - AdaptivePlanningUrlInternal, used instead of the above value for an internal build.
    ///    - AdaptivePlanningLoginUrl
    ///    - AdaptivePlanningLoginUrlInternal, used instead of the above value for an internal build.
    ///    If only the base URL is overridden, the login URL is derived from it.
    /// 2) The PlanningApiBaseUrl and PlanningLoginUrl values in app.config.
    /// </summary>
    public sealed class PlanningConfiguration
    {
        private const String ApiPathPart = "api";

        /// <summary>
        /// Read once when the type initializes. When it is empty, registry overrides are never
        /// consulted.
        /// </summary>
        private static readonly String baseRegistryKeyPath = ConfigurationManager.AppSettings.Get("RegistryKeyLocation");

        private static readonly Lazy<PlanningConfiguration> configurationInstance = new Lazy<PlanningConfiguration>(() => { return new PlanningConfiguration(); });

        private static bool? isInternalBuild;

        /// <summary>
        /// Matches a path that already ends in a version segment such as "v2", so no version is
        /// appended.
        /// </summary>
        private static readonly Regex versionCheck = new Regex(@"v[\d]+$");
        /// <summary>
        /// Matches "/api" anywhere in the path, with or without a trailing slash.
        /// </summary>
        private static readonly Regex apiPathCheck = new Regex(@"/api/?");

        /// <summary>
        /// The list of expected domains.
        /// </summary>
        public static IEnumerable<String> ExpectedDomains { get; } = new[]
        {
            "host-one.example",
            "host-two.example",
            "host-qa.example",
            "host-internal.example",
            "host-qalogin.example",
            "host-loginqa.example",
        };

        /// <summary>
        /// The base URL for the Planning API.
        /// </summary>
        public Uri PlanningBaseUrl { get; }

        /// <summary>
        /// The home URL for the Planning UI, which is often the login URL.
        /// </summary>
        public Uri LoginUrl { get; }

        /// <summary>
        /// A singleton for all application code to reference.
        /// </summary>
        public static PlanningConfiguration Instance => configurationInstance.Value;

        /// <summary>
        /// A boolean indicating if the application is being built for internal use.
        /// </summary>
        public static Boolean IsInternalBuild
        {
            get
            {
                // Cached on first read. A missing or unparsable IsInternal setting counts as
                // false.
                if (!isInternalBuild.HasValue)
                {
                    Boolean value;
                    isInternalBuild = Boolean.TryParse(ConfigurationManager.AppSettings["IsInternal"], out value) && value;
                }
                return isInternalBuild.Value;
            }
        }

        /// <summary>
        /// Given a Uri, makes sure that it point at the api relative to the uri.
        /// </summary>
        /// <param name="url">A url</param>
        /// <returns>A new Uri</returns>
        public static Uri GetRelativeApiUrl(Uri url)
        {
            // Null passes through, which PlanningConnectionInfo uses to flag an invalid
            // DataSourceUri.
            if (url == null)
            {
                return null;
            }

            var uriBuilder = new UriBuilder(url);
            if (!apiPathCheck.IsMatch(uriBuilder.Path))
            {
                uriBuilder.Path += uriBuilder.Path.EndsWith("/", StringComparison.Ordinal) ? ApiPathPart : "/" + ApiPathPart;
            }

            if (!versionCheck.IsMatch(uriBuilder.Path))
            {
                String apiVersion = ConfigurationManager.AppSettings["ApiVersion"];
                uriBuilder.Path += uriBuilder.Path.EndsWith("/", StringComparison.Ordinal) ? apiVersion : "/" + apiVersion;
            }

            return uriBuilder.Uri;
        }

        private PlanningConfiguration()
        {
            Boolean isOverride;
            PlanningBaseUrl = GetUrl("PlanningApiBaseUrl", "AdaptivePlanningUrl", "AdaptivePlanningUrlInternal", out isOverride);
            Uri loginUrl = GetUrl("PlanningLoginUrl", "AdaptivePlanningLoginUrl", "AdaptivePlanningLoginUrlInternal", out Boolean LoginIsOverride);

            if (isOverride && !LoginIsOverride)
            {
                UriBuilder loginBuilder = new UriBuilder(PlanningBaseUrl);
                loginBuilder.Path = null;
                loginUrl = loginBuilder.Uri;
            }
            LoginUrl = loginUrl;
        }

        private static Uri GetUrl(String configName, String standardEntryName, String internalEntryName, out Boolean isOverride)
        {
            // A valid registry override wins. App.config is read only when there is none.
            Uri overrideUrl = GetOverrideUrl(standardEntryName, internalEntryName);
            if (overrideUrl != null)
            {
                isOverride = true;
                return overrideUrl;
            }

            Uri url = Uri.TryCreate(ConfigurationManager.AppSettings[configName], UriKind.Absolute, out Uri result) ? result : null;
            isOverride = false;
            // A missing or relative app.config URL stops configuration loading, because every
            // connection falls back to these values.
            if (url == null)
            {
                throw new PlanningConfigurationException(String.Format(CultureInfo.CurrentCulture, "Application configuration URL {0} is missing or invalid.", configName));
            }
            return url;
        }

        private static Uri GetOverrideUrl(String standardEntryName, String internalEntryName)
        {
            if (!String.IsNullOrEmpty(baseRegistryKeyPath))
            {
                // An internal build reads only the internal entry. A value that is not an absolute
                // URI is treated as absent.
                return Uri.TryCreate(RegistryUtility.GetStringValue(baseRegistryKeyPath, IsInternalBuild ? internalEntryName : standardEntryName), UriKind.Absolute, out Uri result) ? result : null;
            }
            return null;
        }
    }
}
