using System;
using System.Linq;
using System.Configuration;

namespace ElvaVio.Planning.Common
{
    internal sealed class FinancialsConfiguration
    {
        /// <summary>
        /// make this class a singleton
        /// </summary>
        private static readonly Lazy<FinancialsConfiguration> configurationInstance = new Lazy<FinancialsConfiguration>(() => { return new FinancialsConfiguration(); });

        /// <summary>
        /// Singleton for FinancialsConfiguration
        /// </summary>
        public static FinancialsConfiguration Instance => configurationInstance.Value;

        /// <summary>
        /// The financials api version from common settings. 
        /// For example, if promoted token api contains {version} as "v1", then 
        /// result should be including v1. "v1" comes from common settings.
        /// </summary>
        public string FinancialsApiVersion { get; }

        private FinancialsConfiguration()
        {
            // Read once for the life of the process. A missing setting leaves this null, which the
            // FinancialsCredentialExchanger constructor rejects.
            FinancialsApiVersion = ConfigurationManager.AppSettings.Get("FinancialsApiVersion");
        }
    }
}
