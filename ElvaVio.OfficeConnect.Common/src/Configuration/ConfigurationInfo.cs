namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;

    /// <summary>
    /// Configuration values for the Product.
    /// </summary>
    public sealed class ConfigurationInfo
    {
        /// <summary>
        /// The name of the header that contains the custom application name.
        /// The header is used to tell the AppServer the name of the custom application.
        /// </summary>
        public const string CustomAppNameHeaderName = "X-Custom-App-Name";

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode runs the factory once, even under
        /// concurrent first access, so every caller shares one instance built from the app
        /// configuration and the registry.
        /// </summary>
        private static readonly Lazy<ConfigurationInfo> instance = new Lazy<ConfigurationInfo>(() => new ConfigurationInfo());

        /// <summary>
        /// Each cached field is filled on first read and never refreshed, so changes to the sources
        /// during a run are not picked up.
        /// </summary>
        private int? dataAdapterId;

        private bool? isDataAdapterIdOverride;

        private readonly IApplicationConfiguration configuration;

        private readonly IApplicationConfiguration registryConfiguration;

        private Uri productUpdateUrl;

        /// <summary>
        /// Also marks the URL lookup as done. A null productUpdateUrl is a valid result, so it
        /// cannot mark the cache as empty.
        /// </summary>
        private bool? hasProductUpdateUrlOverride;

        private string appNameSuffix;

        private bool? isMachineInstall;

        /// <summary>
        /// The static caches below read from new ApplicationConfiguration and RegistryConfiguration
        /// objects, not from the instance's sources, so constructor arguments have no effect on
        /// them.
        /// </summary>
        private static bool? isInternal;

        private BuildVariant? buildVariant;

        private static TimeSpan? timeout;

        private static TimeSpan? refreshPresentationTimeout;

        private static TimeSpan? defaultPresentationTimeout;

        private static bool? areCustomAutomationPeersEnabled;

        private static int? presentationBatchCellCount;

        /// <summary>
        /// Gets an instance of ConfigurationInfo to be used by the Product clients.
        /// </summary>
        public static ConfigurationInfo Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Data Adapter Id for the Product Application WSDL is a local override (i.e. override in the Registry / ApplicationSettings)
        /// as apposed to from the Product Application.
        /// </summary>
        public bool IsDataAdapterIdOverride
        {
            get
            {
                if (!this.isDataAdapterIdOverride.HasValue)
                {
                    this.SetDataAdapter();
                }

                return this.isDataAdapterIdOverride.Value;
            }
        }

        /// <summary>
        /// Gets identification number corresponding to the Application Products Data Adapter.
        /// </summary>
        /// <exception cref="ProductConfigurationException">Thrown when Data Adapter Id is either missing or invalid.</exception>
        public int DataAdapterId
        {
            get
            {
                if (!this.dataAdapterId.HasValue)
                {
                    this.SetDataAdapter();
                }

                return this.dataAdapterId.Value;
            }
        }

        /// <summary>
        /// Gets optional Product Update URL.
        /// </summary>
        public Uri ProductUpdateUrl
        {
            get
            {
                this.EnsureProductUpdateUrlIsSet();

                return productUpdateUrl;
            }
        }

        /// <summary>
        /// Gets the BuildVariant of the Product.
        /// If the VariantName variable of the applications configuration file is a valid BuildVariant, that type is returned.
        /// If the configuration string is invalid, RetailProduction is returned.
        /// </summary>
        public BuildVariant BuildVariant
        {
            get
            {
                if (!this.buildVariant.HasValue)
                {
                    this.buildVariant = this.configuration.BuildVariant;
                }

                return this.buildVariant.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Product Update URL is a local override (i.e. override in the Registry / ApplicationSettings)
        /// as apposed to from the Product Plus App when connecting the first time.
        /// </summary>
        public bool HasProductUpdateUrlOverride
        {
            get
            {
                this.EnsureProductUpdateUrlIsSet();

                return this.hasProductUpdateUrlOverride.Value;
            }
        }

        /// <summary>
        /// Gets the application name suffix for the Product.
        /// Appended to the end of the name for any clients of the Product.
        /// </summary>
        public string AppNameSuffix
        {
            get
            {
                // A null or empty suffix is not cached, so the configuration is read again on each
                // access until it returns a non-empty string.
                if (string.IsNullOrEmpty(this.appNameSuffix))
                {
                    this.appNameSuffix = this.configuration.AppNameSuffix;
                }

                return this.appNameSuffix;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Product is installed at the machine level.
        /// This is true if the Office Connect Add-in Installer was installed using an MSI.
        /// If installed using ClickOnce, this value is false.
        /// </summary>
        public bool IsMachineInstallation
        {
            get
            {
                if (!this.isMachineInstall.HasValue)
                {
                    this.isMachineInstall = this.configuration.IsMachineInstallation;
                }

                return this.isMachineInstall.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current run is build internal.
        /// </summary>
        public static bool IsInternal
        {
            get
            {
                if (!isInternal.HasValue)
                {
                    isInternal = new ApplicationConfiguration().IsInternal;
                }

                return isInternal.Value;
            }
        }

        /// <summary>
        /// Gets a <see cref="TimeSpan"/> value indicating overall timeout for the web service.
        /// </summary>
        public static TimeSpan Timeout
        {
            get
            {
                if (!timeout.HasValue)
                {
                    // Falls back to 60 minutes when the application configuration has no value.
                    timeout = new ApplicationConfiguration().Timeout ?? TimeSpan.FromMinutes(60);
                }

                return timeout.Value;
            }
        }

        /// <summary>
        /// Gets a <see cref="TimeSpan"/> value indicating overall timeout for a refresh presentation when refresh onsave is enabled.
        /// There is a delay in refreshing the presentation when save is pressed. This timout is used to let the user press save
        /// again if refresh doesn't run within a certain window.
        /// </summary>
        public static TimeSpan RefreshPresentationTimeout
        {
            get
            {
                if (!refreshPresentationTimeout.HasValue)
                {
                    // Precedence is registry, then application configuration, then 30 minutes.
                    refreshPresentationTimeout = new RegistryConfiguration().RefreshPresentationTimeout ??
                                                     new ApplicationConfiguration().RefreshPresentationTimeout ?? TimeSpan.FromMinutes(30);
                }

                return refreshPresentationTimeout.Value;
            }
        }

        /// <summary>
        /// Gets a <see cref="TimeSpan"/> value indicating default timeout for a generic web service calls.
        /// </summary>
        public static TimeSpan DefaultPresentationTimeout
        {
            get
            {
                if (!defaultPresentationTimeout.HasValue)
                {
                    // Falls back to 5 minutes when the application configuration has no value.
                    defaultPresentationTimeout = new ApplicationConfiguration().DefaultPresentationTimeout ?? TimeSpan.FromMinutes(5);
                }

                return defaultPresentationTimeout.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not Custom AutomationPeers are enabled.
        /// </summary>
        public static bool AreCustomAutomationPeersEnabled
        {
            get
            {
                if (!areCustomAutomationPeersEnabled.HasValue)
                {
                    // The assignment caches the registry value and returns it in one step. Only
                    // the registry is consulted for this setting.
                    return (areCustomAutomationPeersEnabled = new RegistryConfiguration().AreCustomAutomationPeersEnabled).Value;
                }

                return areCustomAutomationPeersEnabled.Value;
            }
        }

        /// <summary>
        /// Gets a value specifying the number of cells for batching data using Update API.
        /// </summary>
        public static int PresentationBatchCellCount
        {
            get
            {
                if (!presentationBatchCellCount.HasValue)
                {
                    presentationBatchCellCount = new ApplicationConfiguration().PresentationBatchCellCount;
                }

                return presentationBatchCellCount.Value;
            }
        }

        private ConfigurationInfo()
            : this(new ApplicationConfiguration(), new RegistryConfiguration())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationInfo"/> class.
        /// </summary>
        /// <param name="configuration">The product configuration.In the Product Add-In this is the app settings from the clickonce manifest.
        /// In the plugin this is the xml file next to the plugin.
        /// </param>
        /// <param name="registryConfiguration">Configuration in the register. Used to specify optional overrides
        /// to the configuration file.
        /// </param>
        internal ConfigurationInfo(IApplicationConfiguration configuration, IApplicationConfiguration registryConfiguration)
        {
            // Failing here surfaces a missing source at construction instead of as a
            // NullReferenceException on the first property read.
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (registryConfiguration == null)
            {
                throw new ArgumentNullException("registryConfiguration");
            }

            this.configuration = configuration;
            this.registryConfiguration = registryConfiguration;
        }

        private void SetDataAdapter()
        {
            // Set before the lookup so a missing id still leaves this flag filled. After the
            // exception below, IsDataAdapterIdOverride returns false without retrying, while
            // DataAdapterId calls this method again and throws again.
            this.isDataAdapterIdOverride = false;
            // The registry takes precedence. The application configuration is read only when the
            // registry has no value.
            this.dataAdapterId = this.registryConfiguration.DataAdapterId;
            if (this.dataAdapterId.HasValue)
            {
                this.isDataAdapterIdOverride = true;
            }
            else
            {
                this.dataAdapterId = this.configuration.DataAdapterId;
            }

            // Thrown on every DataAdapterId read while neither source supplies an id, because
            // dataAdapterId stays null.
            if (!this.dataAdapterId.HasValue)
            {
                throw new ProductConfigurationException("Data Adapter Id configuration value is missing or invalid.");
            }
        }

        private void EnsureProductUpdateUrlIsSet()
        {
            if (this.hasProductUpdateUrlOverride.HasValue)
            {
                return;
            }

            // The registry override comes first. A null here falls through to the configuration
            // value, which may itself be null because the URL is optional.
            this.productUpdateUrl = this.registryConfiguration.ProductUpdateUrl;
            if (this.productUpdateUrl != null)
            {
                this.hasProductUpdateUrlOverride = true;
                return;
            }

            this.productUpdateUrl = this.configuration.ProductUpdateUrl;
            this.hasProductUpdateUrlOverride = false;
        }
    }
}
